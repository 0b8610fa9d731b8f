using System.Globalization;

namespace Lordatec.Framework;

/// <summary>
///     Immutable RGB color; each component runs from 0 to 1.
/// </summary>
public readonly struct ColorRgb
{
    public ColorRgb(double red, double green, double blue)
    {
        Red = red;
        Green = green;
        Blue = blue;
    }

    public double Red { get; }
    public double Green { get; }
    public double Blue { get; }

    /// <summary>
    /// Parses an HTML color, "#RRGGBB" or "RRGGBB" (also the short form "#RGB").
    /// </summary>
    /// <exception cref="FormatException">The text is no such color.</exception>
    public static ColorRgb FromHtml(string html)
    {
        Check.ArgumentNotNull(html, nameof(html));

        var hex = html.Trim().TrimStart('#');
        if (hex.Length == 3)
            hex = string.Concat(hex.Select(c => new string(c, 2)));

        if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var rgb))
            throw new FormatException("Malformed HTML color: " + html);

        return new ColorRgb(((rgb >> 16) & 0xFF) / 255d, ((rgb >> 8) & 0xFF) / 255d, (rgb & 0xFF) / 255d);
    }
}
