using System.Globalization;

namespace Lordatec.Framework.Extensions;

public static class ColorRgbExtension
{
    /// <summary>
    /// The color as six hex digits "RRGGBB" without '#'; components outside 0..1 are clamped.
    /// </summary>
    public static string ToHex(this ColorRgb color)
    {
        return ToByte(color.Red).ToString("X2", CultureInfo.InvariantCulture)
             + ToByte(color.Green).ToString("X2", CultureInfo.InvariantCulture)
             + ToByte(color.Blue).ToString("X2", CultureInfo.InvariantCulture);
    }

    private static byte ToByte(double component) => (byte)Math.Round(Math.Clamp(component, 0d, 1d) * 255d);
}
