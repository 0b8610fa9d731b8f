namespace Lordatec.Framework;

/// <summary>
/// The type with a single value, for results that carry no data (e.g. a dialog closed with OK).
/// </summary>
public readonly struct Unit : IEquatable<Unit>
{
    public static readonly Unit Default = default;

    public bool Equals(Unit other) => true;

    public override bool Equals(object? obj) => obj is Unit;

    public override int GetHashCode() => 0;

    public static bool operator ==(Unit left, Unit right) => true;

    public static bool operator !=(Unit left, Unit right) => false;

    public override string ToString() => "()";
}
