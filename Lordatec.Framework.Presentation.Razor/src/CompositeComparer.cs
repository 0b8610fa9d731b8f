namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Compares objects using multiple comparers.
/// </summary>
/// <typeparam name="T"></typeparam>
public sealed class CompositeComparer<T> : IComparer<T>
{
    private readonly IComparer<T>[] _comparator;

    /// <summary>
    /// Creates a new instance with the specified set of comparers.
    /// </summary>
    /// <param name="comparator">The comparers to use when comparing objects.</param>
    public CompositeComparer(params IComparer<T>[] comparator)
    {
        _comparator = comparator;
    }

    /// <inheritdoc />
    public int Compare(T? x, T? y)
    {
        // The first non-zero result wins. If every comparer returns zero, or none are given,
        // FirstOrDefault yields zero, meaning equal.
        return _comparator.Select(comparer => comparer.Compare(x, y)).FirstOrDefault(result => result != 0);
    }
}
