/*
 * Holds the root DataItems and numbers every node from one counter starting at 1, so a parent ID
 * of 0 in Fetch means the root level. Every update context built here shares that counter. Sources
 * are merged through UpdateSource. Fetch serves pages of rows and marks them fetched, which is
 * what EnumerateFetched and ResetFetched track. Lookups by ID or by item walk Enumerate and
 * compare node by node.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.Framework.Presentation.Razor;

internal sealed class DataItemCache<TItem>
{
    private readonly Func<ulong> _idGenerator;
    private readonly List<DataItem<TItem>> _rootItems = [];
    private ulong _nextId = 1;

    public DataItemCache()
    {
        // The post-increment hands out 1, 2, 3 and so on, and the sequence continues across all
        // contexts.
        _idGenerator = () => _nextId++;
    }

    public int Size => _rootItems.Count;

    public DataItemUpdateContext<TItem> GetUpdateContext(Func<TItem, IEnumerable<TItem>>? childrenFunc, Func<TItem, bool>? expandedFunc, Func<TItem, TItem, bool>? sameItemsFunc, bool updateExpanded)
    {
        return new DataItemUpdateContext<TItem>(_idGenerator, childrenFunc, expandedFunc, sameItemsFunc, updateExpanded);
    }

    public bool UpdateSource(IReadOnlyCollection<TItem> items, DataItemUpdateContext<TItem> context)
    {
        return DataItem<TItem>.UpdateItemsFromSource(_rootItems, items, context);
    }

    public bool TryGetDataItem(ulong id, [NotNullWhen(true)] out DataItem<TItem>? dataItem)
    {
        return (dataItem = Enumerate().FirstOrDefault(di => di.Id == id)) is not null;
    }

    public IEnumerable<DataItem<TItem>> Enumerate()
    {
        return DataItem<TItem>.Enumerate(_rootItems);
    }

    public IEnumerable<DataItem<TItem>> EnumerateFetched()
    {
        return DataItem<TItem>.EnumerateFetched(_rootItems);
    }

    public bool ContainsItem(TItem item)
    {
        return Enumerate().Any(di => Equals(di.Item, item));
    }

    public ulong? IdFor(TItem item)
    {
        return Enumerate().FirstOrDefault(di => Equals(di.Item, item))?.Id;
    }

    public List<DataItem<TItem>> Fetch(ulong parentId, int startIndex, int count, DataItemSort<TItem>[] sortOrder, DataItemUpdateContext<TItem> updateContext, out bool newFetches)
    {
        DataItem<TItem>? parentItem = null;
        if (parentId != 0)
        {
            TryGetDataItem(parentId, out parentItem);
            Check.State(parentItem is not null, $"Parent for ID {parentId} not found!");
        }

        // A parent's children are loaded on demand through GetChildren.
        IReadOnlyCollection<DataItem<TItem>> itemsToSort = parentItem?.GetChildren(updateContext) ?? _rootItems;
        IEnumerable<DataItem<TItem>> rowItems = sortOrder.Length == 0
            ? itemsToSort
            : itemsToSort.OrderBy(i => i.Item, BuildItemComparer(in sortOrder));

        // Only the root level is paged by count. Under a parent, every child from startIndex
        // onward is returned. For example, startIndex 10 with count 20 at the root yields rows 10
        // to 29.
        rowItems = rowItems.Skip(startIndex);
        if (parentId == 0)
        {
            rowItems = rowItems.Take(count);
        }

        var rows = rowItems.ToList();

        newFetches = false;
        // newFetches reports whether any returned row was handed out for the first time.
        foreach (var unfetched in rows.Where(i => !i.Fetched))
        {
            unfetched.Fetched = true;
            newFetches = true;
        }

        return rows;
    }

    public static IComparer<TItem> BuildItemComparer(in DataItemSort<TItem>[] sortOrder)
    {
        // Comparers run in sort-order sequence. The first non-zero result decides the comparison,
        // so earlier entries take precedence.
        return new CompositeComparer<TItem>(sortOrder.Select(ItemComparer<TItem>.From).ToArray());
    }

    public void ResetFetched()
    {
        foreach (var dataItem in EnumerateFetched())
        {
            dataItem.Fetched = false;
        }
    }

    public IEnumerable<DataItem<TItem>> EnumerateRootItems()
    {
        return _rootItems;
    }
}
