/*
 * Converts DateTime to and from text, either in the invariant round-trip "o" format or under the
 * formats and culture supplied by an IProvideStringFormat.
 */
namespace Lordatec.Framework;

using System.Globalization;

/// <summary>
/// Konvertierung von Zeitangaben.
/// </summary>
/// <remarks>Siehe auch: https://stackoverflow.com/questions/25161374/simplest-way-to-convert-c-sharp-datetime-to-standard-string-format</remarks>
public static class DateTimeConversion
{
    public static string ConvertToString(this DateTime dateTime)
    {
        return dateTime.ToString("o", CultureInfo.InvariantCulture);
    }

    public static DateTime ConvertToDateTime(this string dateTimeString)
    {
        // RoundtripKind restores the Kind written by "o": a trailing Z gives Utc, an offset gives
        // Local, and neither gives Unspecified.
        return DateTime.ParseExact(dateTimeString, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }

    /// <summary>
    /// Liefert Zeitangabe als Zeichenkette.
    /// </summary>
    /// <param name="dateTime">Zeitangabe.</param>
    /// <param name="formatProvider">Formatierung.</param>
    /// <returns>Zeichenkette.</returns>
    public static string ConvertToString(this DateTime dateTime, IProvideStringFormat formatProvider)
    {
        Check.ArgumentNotNull(formatProvider, nameof(formatProvider));

        // Only the first configured format is used for output, while parsing accepts any of them.
        return !formatProvider.DateTimeFormats.IsNullOrEmpty() ?
                dateTime.ToString(formatProvider.DateTimeFormats.First(), formatProvider.FormatProvider) :
                dateTime.ToString(formatProvider.FormatProvider);
    }

    /// <summary>
    /// Liefert Zeichenkette als Zeitangabe.
    /// </summary>
    /// <param name="dateTimeString">Zeichenkette.</param>
    /// <param name="formatProvider">Formatierung.</param>
    /// <returns>Zeitangabe/<see langword="null"/>.</returns>
    public static DateTime? ConvertToDateTime(this string? dateTimeString, IProvideStringFormat formatProvider)
    {
        Check.ArgumentNotNull(formatProvider, nameof(formatProvider));

        // Null, empty or whitespace-only text yields null instead of a parse error.
        if (string.IsNullOrWhiteSpace(dateTimeString))
            return null;

        // Without formats, parsing is driven by the culture; with formats, the text must match one
        // of them exactly.
        return formatProvider.DateTimeFormats.IsNullOrEmpty() ?
                DateTime.Parse(dateTimeString, formatProvider.FormatProvider, formatProvider.DateTimeStyles) :
                DateTime.ParseExact(dateTimeString, formatProvider.DateTimeFormats, formatProvider.FormatProvider, formatProvider.DateTimeStyles);
    }
}
