/*
 * Turns integer values into strings, either through the format and culture carried by an
 * IProvideStringFormat or through the invariant culture, and runs a delegate a given number of
 * times, eagerly or lazily collecting results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lordatec.Framework;

public static class IntExtension
{
  public static string ToString(this long value, IProvideStringFormat formatProvider)
  {
    Check.ArgumentNotNull(formatProvider, nameof(formatProvider));
    // Picks one of four calls. With no IntegerFormat and no FormatProvider, Convert.ToString uses
    // the current culture. With IntegerFormat "N0" and a null FormatProvider, the result is
    // value.ToString("N0") in the current culture.
    return string.IsNullOrEmpty(formatProvider.IntegerFormat) ?
      formatProvider.FormatProvider == null ? Convert.ToString(value) : Convert.ToString(value, formatProvider.FormatProvider) :
      formatProvider.FormatProvider == null ? value.ToString(formatProvider.IntegerFormat) : value.ToString(formatProvider.IntegerFormat, formatProvider.FormatProvider);
  }

  public static string ToInvariantString(this long value)
  {
    return value.ToString(CultureInfo.InvariantCulture);
  }

  public static string ToInvariantString(this int value)
  {
    return value.ToString(CultureInfo.InvariantCulture);
  }

  public static string ToInvariantString(this short value)
  {
    return value.ToString(CultureInfo.InvariantCulture);
  }

  public static void Repeat(this int count, Action action)
  {
    Check.ArgumentNotNull(action, nameof(action));
    Check.ArgumentRange(count >= 0, "Negative repetition count is impossible");
    for (var i = 0; i < count; i++)
    {
      action();
    }
  }

  public static IEnumerable<TResult> ForEach<TResult>(this int count, Func<TResult> action)
  {
    // This is an iterator, so these checks run only when enumeration starts, not at the call, and
    // each enumeration invokes action count times again.
    Check.ArgumentNotNull(action, nameof(action));
    Check.ArgumentRange(count >= 0, "Negative repetition count is impossible");
    for (var i = 0; i < count; i++)
    {
      yield return action();
    }
  }
}
