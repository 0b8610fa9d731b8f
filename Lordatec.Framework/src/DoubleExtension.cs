namespace Lordatec.Framework;

using System.Globalization;

public static class DoubleExtension
{
    /// <summary>
    /// Formatiert den Wert.
    /// </summary>
    /// <param name="value">Zu formatierender Wert.</param>
    /// <param name="formatProvider">Steuerung der Formatierung.</param>
    /// <returns>Formatierter Wert.</returns>
    public static string ToString(this double value, IProvideStringFormat formatProvider)
    {
        return Format(value, formatProvider);
    }

    /// <summary>
    /// Formats the float itself, by the same rules as a double, so it keeps its shortest text.
    /// </summary>
    public static string ToString(this float value, IProvideStringFormat formatProvider)
    {
        return Format(value, formatProvider);
    }

    private static string Format(IFormattable value, IProvideStringFormat formatProvider)
    {
        // With no format set, a null provider falls back to the invariant culture; with a format
        // set, a null provider uses the current culture.
        return string.IsNullOrEmpty(formatProvider.FloatingFormat) ?
                value.ToString(null, formatProvider.FormatProvider ?? CultureInfo.InvariantCulture) :
                value.ToString(formatProvider.FloatingFormat, formatProvider.FormatProvider);
    }

    public static string ToInvariantString(this float value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    public static string ToInvariantString(this double value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    public static int GetDecimalDigits(double? nullable)
    {
        if (!nullable.HasValue)
            return 0;

        // Formats and splits with the current culture's separator, so the count
        // does not depend on the UI culture; e.g. 1.25 gives 2.
        var values = nullable.Value.ToString(CultureInfo.CurrentCulture).Split(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.ToCharArray());
        if ((values.Length >= 2) && !string.IsNullOrEmpty(values[1]))
            return values[1].Length;

        return 0;
    }
}
