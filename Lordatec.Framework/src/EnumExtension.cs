namespace Lordatec.Framework;

using System.ComponentModel.DataAnnotations;

public static class EnumExtension
{
    /// <summary>
    /// Konvertiert einen Enumeratorwert.
    /// </summary>
    /// <param name="val">Ursprungswert</param>
    /// <typeparam name="T">Zieltyp</typeparam>
    /// <returns>Konvertierter Wert.</returns>
    public static T As<T>(this Enum val)
    {
        // Converts by name into T, so T must define a member with the same name;
        // values with no defined name also fail.
        return (T)Enum.Parse(typeof(T),val.ToString());
    }

    /// <summary>
    /// Serialisiert den Wert.
    /// </summary>
    /// <param name="value">Zu serialisierender Wert.</param>
    /// <param name="formatProvider">Steuerung der Formatierung.</param>
    /// <returns>Serialisierter Wert.</returns>
    public static string ToString(this Enum value, IProvideStringFormat formatProvider)
    {
        // EnumFormat is an Enum format string such as "D" or "G".
        return !string.IsNullOrEmpty(formatProvider.EnumFormat) ? value.ToString(formatProvider.EnumFormat) : value.ToString();
    }

    /// <summary>
    /// Wandelt einen Namen in den zugehörigen Enumerationswert um.
    /// </summary>
    /// <param name="name">Name des Enumerationswerts.</param>
    /// <typeparam name="T">Enumerationstyp.</typeparam>
    /// <returns>Enumerationswert.</returns>
    public static T Parse<T>(this string name) where T: struct
    {
        return (T)Enum.Parse(typeof(T), name);
    }

    /// <summary>
    /// Liefert den Anzeigetext, der im Attribut <see cref="System.ComponentModel.DataAnnotations.DisplayAttribute" /> angegeben ist.
    /// </summary>
    /// <param name="value">Enumerationswert.</param>
    /// <returns>Angabe im Attribut.</returns>
    /// <exception cref="ArgumentNullException">Das Argument <paramref name="value" /> ist <see langword="null" />.</exception>
    /// <exception cref="InvalidOperationException">Die zu dem Wert gehörigen Daten sind nicht vorhanden.</exception>
    public static string GetDisplayName(this Enum value)
    {
        Check.ArgumentNotNull(value, nameof(value));

        var field = value.GetType().GetField(value.ToString());
        // A value with no defined field, such as a combined flag, throws here.
        Check.ArgumentNotNull(field, nameof(field));

        // The first DisplayAttribute wins; a missing Name falls back to the enum name.
        var displayAttribute = (DisplayAttribute[])field.GetCustomAttributes(typeof(DisplayAttribute), false);
        return (displayAttribute.Length == 0)
                ? value.ToString()
                : displayAttribute[0].Name ?? value.ToString();
    }

    /// <summary>
    /// Liefert den Beschreibungstext, der im Attribut <see cref="System.ComponentModel.DataAnnotations.DisplayAttribute" /> angegeben ist.
    /// </summary>
    /// <param name="value">Enumerationswert</param>
    /// <returns>Angabe im Attribut.</returns>
    /// <exception cref="ArgumentNullException">Das Argument <paramref name="value" /> ist <see langword="null" />.</exception>
    /// <exception cref="InvalidOperationException">Die zu dem Wert gehörigen Daten sind nicht vorhanden.</exception>
    public static string GetDescription(this Enum value)
    {
        Check.ArgumentNotNull(value, nameof(value));

        var field = value.GetType().GetField(value.ToString());
        Check.ArgumentNotNull(field, nameof(field));

        // A missing Description falls back to the enum name, not to Name.
        var displayAttribute = (DisplayAttribute[])field.GetCustomAttributes(typeof(DisplayAttribute), false);
        return (displayAttribute.Length == 0)
                ? value.ToString()
                : displayAttribute[0].Description ?? value.ToString();
    }

    /// <summary>
    /// Liefert den Wert vollständig in Großbuchstaben.
    /// </summary>
    /// <param name="value">Inhalt.</param>
    /// <returns>Wertetext.</returns>
    public static string ToUppercaseString(this Enum value)
    {
        // Invariant casing keeps the result independent of the current culture.
        return value.ToString().ToUpperInvariant();
    }

    /// <summary>
    /// Liefert den Wert vollständig in Kleinbuchstaben.
    /// </summary>
    /// <param name="value">Inhalt.</param>
    /// <returns>Wertetext.</returns>
    public static string ToLowercaseString(this Enum value)
    {
        return value.ToString().ToLowerInvariant();
    }
}
