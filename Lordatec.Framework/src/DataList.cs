/*
 * Keeps data in a private List<IData> exposed as an IDataList; the indexer, Add, Clear, Insert,
 * Remove and RemoveAt are virtual. Equality is order-sensitive against any IDataList, and the hash
 * is just the count, which equal lists share.
 */
using System.Collections;

namespace Lordatec.Framework;

/// <summary>
/// List of data. Equal when both hold equal data in the same order.
/// </summary>
public class DataList : AbstractData, IDataList
{
    private readonly List<IData> _items;

    public DataList()
    {
        _items = new List<IData>();
    }

    public DataList(IEnumerable<IData> items)
    {
        Check.ArgumentNotNull(items, nameof(items));

        _items = new List<IData>(items);
    }

    public virtual IData this[int index]
    {
        get => _items[index];
        set => _items[index] = value;
    }

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public virtual void Add(IData item) => _items.Add(item);

    public virtual void Clear() => _items.Clear();

    /// <summary>
    /// Contains, IndexOf and Remove match by each item's Equals, so a different instance holding
    /// equal data is found.
    /// </summary>
    public bool Contains(IData item) => _items.Contains(item);

    public void CopyTo(IData[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

    public int IndexOf(IData item) => _items.IndexOf(item);

    public virtual void Insert(int index, IData item) => _items.Insert(index, item);

    public virtual bool Remove(IData item) => _items.Remove(item);

    public virtual void RemoveAt(int index) => _items.RemoveAt(index);

    public IEnumerator<IData> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
            return true;

        // SequenceEqual compares in order with default equality: [a, b] and [b, a] are not equal.
        return obj is IDataList other && _items.SequenceEqual(other);
    }

    public override int GetHashCode() => Count;
}
