namespace Lordatec.Framework;

/// <summary>
/// Enumerationstyp.
/// </summary>
// ReSharper disable once MemberCanBePrivate.Global
public static class Enum<TEnum>
        where TEnum : struct, IComparable, IFormattable, IConvertible
{
    static Enum()
    {
        // Computed once per enum type on first use of any member.
        NullableValues = Enum.GetValues(typeof(TEnum)).Cast<TEnum?>().ToList();
        Values = Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToList();

        HighestValue = Values.Max();
        // Converted via Int64, so every underlying type works, up to long.MaxValue for ulong;
        // a maximum at the upper limit of the underlying type wraps around.
        OutOfRange = (TEnum)Enum.ToObject(typeof(TEnum), Convert.ToInt64(HighestValue) + 1);
    }

    /// <summary>
    /// Konvertierte Enumerationswerte.
    /// </summary>
    public static readonly IReadOnlyList<TEnum?> NullableValues;

    public static IReadOnlyList<TEnum> Values { get; }

    public static TEnum HighestValue { get; }
    
    public static TEnum OutOfRange { get; }

    /// <summary>
    /// Liefert den höchsten Enumerationswert.
    /// </summary>
    /// <returns>Ermittelter Schlüssel.</returns>
    public static TEnum GetHighestValue() => HighestValue;

    /// <summary>
    /// Liefert einen Enumerationswert der außerhalb des erlaubten Wertebereichs liegt.
    /// </summary>
    /// <returns>Ermittelter Schlüssel.</returns>
    public static TEnum GetOutOfRange() => OutOfRange;

    /// <summary>
    /// Liefert alle Enumerationswerte.
    /// </summary>
    /// <returns>Enumeration der Enumerationwerte.</returns>
    public static IReadOnlyList<TEnum> GetValues() => Values;
}
