namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Contains data required for updating <see cref="DataItem{TItem}"/> instances from a source.
/// </summary>
internal sealed class DataItemUpdateContext<TItem>(Func<ulong> nextId, Func<TItem, IEnumerable<TItem>>? childrenFunc, Func<TItem, bool>? expandedFunc, Func<TItem, TItem, bool>? sameItemsFunc, bool updateExpanded)
{
    /// <summary>
    /// Gets the next unique item ID.
    /// </summary>
    /// <returns>The unique ID.</returns>
    public ulong NextId() => nextId();

    /// <summary>
    /// Gets whether the items form a tree.
    /// </summary>
    public bool IsTree => childrenFunc is not null;

    /// <summary>
    /// Gets the children of an item.
    /// </summary>
    /// <param name="item">The parent item.</param>
    /// <returns>The children or an empty sequence.</returns>
    public IEnumerable<TItem> GetChildren(TItem item) => childrenFunc?.Invoke(item) ?? Array.Empty<TItem>();

    /// <summary>
    /// Gets whether an item has any children.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns><c>true</c> if the item has children.</returns>
    public bool HasChildren(TItem item) => GetChildren(item).Any();

    /// <summary>
    /// Gets whether an item is expanded.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns><c>true</c> if the item is expanded or no expansion function is set.</returns>
    public bool IsExpanded(TItem item) => expandedFunc?.Invoke(item) ?? true;

    /// <summary>
    /// Gets whether two items are the same.
    /// </summary>
    /// <param name="item1">The first item.</param>
    /// <param name="item2">The second item.</param>
    /// <returns><c>true</c> if the items are the same.</returns>
    public bool AreSameItems(TItem item1, TItem item2) => sameItemsFunc!.Invoke(item1, item2);

    /// <summary>
    /// Gets whether the expansion state is updated from the source.
    /// </summary>
    public bool UpdateExpanded { get; } = updateExpanded;
}
