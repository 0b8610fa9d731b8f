namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Information for sorting data items.
/// </summary>
internal sealed class DataItemSort<TItem>
{
    /// <summary>
    /// Creates the sort information.
    /// </summary>
    /// <param name="column">The column</param>
    /// <param name="ascending">Whether to sort ascending.<br/>Pass <c>false</c> to sort descending.</param>
    internal DataItemSort(DataColumn<TItem> column, bool ascending)
    {
        Column = column;
        Ascending = ascending;
    }

    /// <summary>
    /// Gets the comparison function.
    /// </summary>
    public Comparison<TItem>? SortFunc => Column.SortFunc;

    /// <summary>
    /// Gets the value selection function.
    /// </summary>
    public Func<TItem, string>? ValueFunc => Column.ValueFunc;

    /// <summary>
    /// Gets whether to sort ascending.
    /// </summary>
    public bool Ascending { get; }

    /// <summary>
    /// Sort and value functions are read from the column on every access, so later sorts see
    /// changes to the column.
    /// </summary>
    private DataColumn<TItem> Column { get; }
}
