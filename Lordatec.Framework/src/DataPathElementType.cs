namespace Lordatec.Framework;

/// <summary>
/// Kind of one element in a parsed data path.
/// </summary>
public enum DataPathElementType
{
    /// <summary>End of path (data element in path expression).</summary>
    EndOfPath,

    /// <summary>Name element in path expression (collection key).</summary>
    Name,

    /// <summary>Index element in path expression (collection index).</summary>
    Index
}
