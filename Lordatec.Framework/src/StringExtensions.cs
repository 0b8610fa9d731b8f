using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.Framework
{
  /// <summary>
  /// Extensions for <see cref="string"/>.
  /// </summary>
  public static class StringExtensions
  {

    /// <summary>
    /// Cuts the string to at most <paramref name="maxLength"/> characters.
    /// </summary>
    public static string LimitLength(this string source, int maxLength)
    {
      Check.ArgumentNotNull(source, nameof(source));

      // A negative maximum length is passed to Substring and throws there instead of being
      // clamped.
      return source.Length <= maxLength ? source : source.Substring(0, maxLength);
    }

    /// <summary>
    /// Tests whether the specified string is contained in this string.
    /// </summary>
    /// <param name="target">The value.</param>
    /// <param name="comparison">The string comparison behavior.</param>
    /// <returns>True whatever <paramref name="target"/> is contained in this string <paramref name="value" />.</returns>
    public static bool Contains(this string value, string target, StringComparison comparison)
    {
      // A null target is passed on to IndexOf unchecked, and an empty target always counts as
      // contained.
      return value.IndexOf(target, comparison) >= 0;
    }

    /// <summary>Indicates whether the specified string is <see langword="null" /> or is an empty string (="").</summary>
    /// <returns>True whatever the specified string is <see langword="null" /> or an <see cref="F:System.String.Empty" /> string.</returns>
    /// <param name="str">The string to test.</param>
    public static bool IsNullOrEmpty([NotNullWhen(false)] this string str)
    {
      return string.IsNullOrEmpty(str);
    }

    /// <summary>Indicates whether the specified string is NOT <see langword="null" /> AND NOT is an empty string (="").</summary>
    /// <returns>True whatever the specified string is neither <see langword="null" /> nor an <see cref="F:System.String.Empty" /> string.</returns>
    /// <param name="str">The string to test.</param>
    public static bool IsNotNullOrEmpty([NotNullWhen(true)] this string str)
    {
      return !str.IsNullOrEmpty();
    }

    /// <summary>
    /// Indicates whether the specified string is <see langword="null" /> or a string of whitespaces.
    /// </summary>
    /// <returns>True whatever the specified string is <see langword="null" /> or a string of whitespaces.</returns>
    /// <param name="str">The string to test.</param>
    public static bool IsNullOrWhitespace([NotNullWhen(false)] this string str)
    {
      return string.IsNullOrWhiteSpace(str);
    }

    /// <summary>
    /// Indicates whether the specified string is NOT <see langword="null" /> AND NOT a string of whitespaces.
    /// </summary>
    /// <returns>True whatever the specified string is neither <see langword="null" /> nor a string of whitespaces.</returns>
    /// <param name="str">The string to test.</param>
    public static bool IsNotNullOrWhitespace([NotNullWhen(true)] this string str)
    {
      return !string.IsNullOrWhiteSpace(str);
    }

    /// <summary>
    /// Split the string by the a specified separator.
    /// Performance is important. The separator check function is invoked only once for each character.
    /// </summary>
    /// <returns>An enumerable of sub strings which are seperated by the specified separator.</returns>
    /// <param name="str">The string to test.</param>
    /// <param name="isSeparator">The function, which defines a separator.</param>
    public static IEnumerable<string> Split(this string str, Func<char, bool> isSeparator)
    {
      Check.ArgumentNotNull(str, nameof(str));
      Check.ArgumentNotNull(isSeparator, nameof(isSeparator));

      var start = 0;

      // The predicate is evaluated exactly once per character, and each separator ends one piece,
      // so "a,,b" yields "a", "", "b".
      for (var index = 0; index < str.Length; index++)
        if (isSeparator(str[index]))
        {
          yield return str.Substring(start, index - start);
          start = index + 1;
        }

      // The remainder after the last separator is always returned, so an empty string yields one
      // empty piece and a trailing separator yields a trailing empty piece.
      yield return str.Substring(start);
    }

    /// <summary>
    /// Removes the specified character from the start and the end of the string if both the start and the end character match it.
    /// </summary>
    public static string TrimMatching(this string str, char ch)
    {
      Check.ArgumentNotNull(str, nameof(str));

      // A single-character string is never trimmed, even when it equals the character, because the
      // start and the end would be the same position.
      if (str.Length < 2)
        return str;

      if (str[0] != ch || str[str.Length - 1] != ch)
        return str;

      // Only one character is removed from each end; for "''a''" with a quote the result is "'a'".
      return str.Substring(1, str.Length - 2);
    }

    /// <summary>
    /// Replaces each occurrence of [substr] in [source] with the value returned by [valueFunc].
    /// </summary>
    /// <param name="valueFunc">Lamda resolver to get a runtime value</param>
    public static string Replace(this string source, string substr, StringComparison comparison, Func<string> valueFunc)
    {
      if (source == null)
        return null;
      Check.ArgumentNotNull(substr, nameof(substr));
      Check.ArgumentNotNull(valueFunc, nameof(valueFunc));

      // The value function is called once, before any replacement, even when the text contains no
      // occurrence.
      return source.Replace(substr, valueFunc(), comparison);
    }

    /// <summary>
    /// Replaces each occurrence of [substr] in [source] with [value].
    /// </summary>
    public static string Replace(this string source, string substr, StringComparison comparison, string value)
    {
      if (source == null)
        return null;
      Check.ArgumentNotNull(substr, nameof(substr));

      // A null value removes each occurrence, as the framework Replace treats it as empty.
      return source.Replace(substr, value, comparison);
    }
  }
}
