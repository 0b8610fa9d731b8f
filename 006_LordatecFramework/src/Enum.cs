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
        // Unboxing to int throws InvalidCastException for enums whose underlying type is not int;
        // an int-based maximum of int.MaxValue overflows.
        OutOfRange = (TEnum)(object)((int)(object)HighestValue + 1);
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
