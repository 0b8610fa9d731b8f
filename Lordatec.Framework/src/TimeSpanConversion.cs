/*
 * Formats and parses TimeSpan values with the formats and culture of an IProvideStringFormat,
 * falling back to the default TimeSpan text when no formats are given.
 */
using System;
using System.Linq;

namespace Lordatec.Framework;

/// <summary>
/// TimeSpan conversion extensions.
/// </summary>
public static class TimeSpanConversion
{
  public static string ConvertToString(this TimeSpan timeSpan, IProvideStringFormat formatProvider)
  {
    Check.ArgumentNotNull(formatProvider, nameof(formatProvider));
    if (!formatProvider.TimeSpanFormats.IsNullOrEmpty())
    {
      // Only the first format is used for output, while parsing accepts any listed format.
      return timeSpan.ToString(formatProvider.TimeSpanFormats.First(), formatProvider.FormatProvider);
    }
    return timeSpan.ToString();
  }

  public static TimeSpan? ConvertToTimeSpan(this string timeSpanString, IProvideStringFormat formatProvider)
  {
    Check.ArgumentNotNull(formatProvider, nameof(formatProvider));
    // Null or whitespace input yields null; other unparseable input throws from Parse or
    // ParseExact.
    return string.IsNullOrWhiteSpace(timeSpanString)
      ? null
      : formatProvider.TimeSpanFormats.IsNullOrEmpty()
        ? TimeSpan.Parse(timeSpanString, formatProvider.FormatProvider)
        : TimeSpan.ParseExact(timeSpanString, formatProvider.TimeSpanFormats, formatProvider.FormatProvider);
  }
}
