namespace Lordatec.Framework;

/// <summary>
/// The type with a single value, for results that carry no data (e.g. a dialog closed with OK).
/// </summary>
public readonly struct Unit
{
    public static readonly Unit Default = default;
}
