/*
 * Wraps source items in nodes that carry a generated ID, expansion and fetch flags, and a lazily
 * loaded child list, so a flat list or a tree can be diffed against a fresh source.
 * UpdateItemsFromSource pairs targets with sources by position. Equal items keep their node and
 * ID, differing ones get a new ID, extra sources are appended and surplus targets trimmed.
 * Enumerate and EnumerateFetched yield the roots first and then drain queued child lists level by
 * level.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.Framework.Presentation.Razor;

internal sealed class DataItem<TItem>
{
    private List<DataItem<TItem>> _children = [];

    public DataItem(TItem item, DataItemUpdateContext<TItem> context)
    {
        Id = context.NextId();
        Item = item;
        // Only tree contexts mark a node expanded, and IsExpanded counts as true when no expansion
        // function is given.
        Expanded = context.IsTree && context.IsExpanded(item);
        HasChildren = context.HasChildren(item);
    }

    public ulong Id { get; private set; }

    public TItem Item { get; private set; }

    public bool HasChildren { get; private set; }

    public bool Fetched { get; set; }

    public bool Expanded { get; set; }

    public IReadOnlyCollection<DataItem<TItem>> GetChildren(DataItemUpdateContext<TItem> updateContext)
    {
        if (!HasChildren)
        {
            return Array.Empty<DataItem<TItem>>();
        }

        // An empty list means the children are not loaded yet. If the children function then
        // returns nothing, HasChildren is cleared, so later calls return the empty array at once.
        if (_children.Count == 0)
        {
            var childItems = EnumerableHelper.ReadOnlyCollectionFrom(updateContext.GetChildren(Item));
            _children.AddRange(childItems.Select(c => new DataItem<TItem>(c, updateContext)));
            HasChildren = _children.Count > 0;
        }

        return _children;
    }

    internal bool UpdateChildrenFromSource(IReadOnlyCollection<TItem> items, DataItemUpdateContext<TItem> context)
    {
        var changed = UpdateItemsFromSource(_children, items, context);
        HasChildren = _children.Count > 0;
        return changed;
    }

    internal static bool UpdateItemsFromSource(List<DataItem<TItem>> targetItems, IReadOnlyCollection<TItem> sourceItems, DataItemUpdateContext<TItem> context)
    {
        // A count mismatch flags a change up front; for example, 3 targets against 5 sources is
        // already a change.
        var changed = targetItems.Count != sourceItems.Count;
        var appending = false;

        using var targetEnumerator = targetItems.GetEnumerator();
        using var sourceEnumerator = sourceItems.GetEnumerator();

        while (sourceEnumerator.MoveNext())
        {
            var sourceItem = sourceEnumerator.Current;
            // The target list's enumerator must not be advanced once Add has modified the list, so
            // the appending flag makes every later source go straight to Add.
            if (appending || !targetEnumerator.MoveNext())
            {
                appending = true;
                targetItems.Add(new DataItem<TItem>(sourceItem, context));
                continue;
            }

            var targetItem = targetEnumerator.Current;
            var previousItem = targetItem.Item;
            if (Equals(previousItem, sourceItem))
            {
                var childrenChanged = targetItem.UpdateItem(sourceItem, context);
                // This parses as (changed | childrenChanged) || !AreSameItems. The same-items
                // check therefore runs only while nothing has changed so far.
                changed = changed | childrenChanged || !context.AreSameItems(previousItem, sourceItem);
            }
            else
            {
                changed = true;
                targetItem.ReplaceItem(sourceItem, context);
            }
        }

        // For example, 5 targets against 3 sources leaves a surplus of 2: the last two nodes are
        // removed and a change is reported.
        var surplus = targetItems.Count - sourceItems.Count;
        if (surplus <= 0)
        {
            return changed;
        }

        targetItems.RemoveRange(targetItems.Count - surplus, surplus);
        return true;
    }

    private void ReplaceItem(TItem source, DataItemUpdateContext<TItem> context)
    {
        // A fresh ID makes the reused node count as a new row for anything keyed by ID.
        Id = context.NextId();
        UpdateItem(source, context);
    }

    private bool UpdateItem(TItem item, DataItemUpdateContext<TItem> context)
    {
        Item = item;
        // For a non-tree context the child list is dropped, and no child change is reported.
        if (!context.IsTree)
        {
            _children = [];
            return false;
        }

        HasChildren = context.HasChildren(item);
        if (context.UpdateExpanded)
        {
            Expanded = context.IsExpanded(item);
        }

        // Children are refreshed only when the item has children and is expanded. Collapsed
        // subtrees are left untouched.
        return HasChildren
            && Expanded
            && UpdateChildrenFromSource(EnumerableHelper.ReadOnlyCollectionFrom(context.GetChildren(item)), context);
    }

    /// <summary>
    /// The queue is first-in, first-out, so roots come first, then their children, then deeper
    /// levels. Below the roots, a child list is queued whenever its node has children.
    /// </summary>
    public static IEnumerable<DataItem<TItem>> Enumerate(List<DataItem<TItem>> rootItems)
    {
        Queue<List<DataItem<TItem>>>? childrenStack = null;
        foreach (var rootItem in rootItems)
        {
            yield return rootItem;

            if (rootItem.HasChildren && rootItem.Expanded)
            {
                (childrenStack ??= new Queue<List<DataItem<TItem>>>()).Enqueue(rootItem._children);
            }
        }

        if (childrenStack is null)
        {
            yield break;
        }

        while (childrenStack.TryDequeue(out var children))
        {
            foreach (var child in children)
            {
                yield return child;

                if (child.HasChildren)
                {
                    childrenStack.Enqueue(child._children);
                }
            }
        }
    }

    /// <summary>
    /// Unfetched nodes are skipped along with their whole subtree. At every level, child lists are
    /// queued only for expanded nodes.
    /// </summary>
    public static IEnumerable<DataItem<TItem>> EnumerateFetched(List<DataItem<TItem>> rootItems)
    {
        Queue<List<DataItem<TItem>>>? childrenStack = null;
        foreach (var rootItem in rootItems)
        {
            if (!rootItem.Fetched)
            {
                continue;
            }

            yield return rootItem;

            if (rootItem.HasChildren && rootItem.Expanded)
            {
                (childrenStack ??= new Queue<List<DataItem<TItem>>>()).Enqueue(rootItem._children);
            }
        }

        if (childrenStack is null)
        {
            yield break;
        }

        while (childrenStack.TryDequeue(out var children) && children is not null)
        {
            foreach (var child in children)
            {
                if (!child.Fetched)
                {
                    continue;
                }

                yield return child;

                if (child.HasChildren && child.Expanded)
                {
                    childrenStack.Enqueue(child._children);
                }
            }
        }
    }

    /// <summary>
    /// The count is the direct children plus the recursive counts of expanded children. For
    /// example, 3 children, one of them expanded with 2 children of its own, gives 5.
    /// </summary>
    public int CountExpandedDescendants(DataItemUpdateContext<TItem> context)
    {
        return _children.Count + _children.Where(c => c.Expanded).Sum(c => c.CountExpandedDescendants(context));
    }
}
