namespace Lordatec.Framework;

/// <summary>
/// One element of a <see cref="DataPath"/>: a name (dictionary key), an index (list position) or
/// the end-of-path terminator. Two elements are equal when type, name and index match.
/// </summary>
public readonly struct DataPathElement : IEquatable<DataPathElement>
{
    /// <summary>The terminator that ends every path.</summary>
    public static readonly DataPathElement EndOfPath = default;

    public DataPathElement(string name)
    {
        Check.ArgumentNotNull(name, nameof(name));

        Type = DataPathElementType.Name;
        Name = name;
        Index = 0;
    }

    public DataPathElement(int index)
    {
        Type = DataPathElementType.Index;
        Name = null;
        Index = index;
    }

    public DataPathElementType Type { get; }

    /// <summary>The key, set only for <see cref="DataPathElementType.Name"/>.</summary>
    public string? Name { get; }

    /// <summary>The position, set only for <see cref="DataPathElementType.Index"/>.</summary>
    public int Index { get; }

    public bool Equals(DataPathElement other) => Type == other.Type && Index == other.Index && string.Equals(Name, other.Name, StringComparison.Ordinal);

    public override bool Equals(object? obj) => obj is DataPathElement other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Type, Name, Index);

    public static bool operator ==(DataPathElement left, DataPathElement right) => left.Equals(right);

    public static bool operator !=(DataPathElement left, DataPathElement right) => !left.Equals(right);
}
