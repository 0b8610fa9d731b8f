/*
 * Keeps named data in a private Dictionary<string, IData>, keyed ordinally and case-sensitively.
 * The indexer, Add(key, value), Clear and Remove(key) are virtual, and the pair overloads of Add
 * and Remove go through them, so an override sees both paths. Equality and hash ignore entry
 * order; the hash uses only the count and keys, which equal dictionaries share.
 */
using System.Collections;

namespace Lordatec.Framework;

/// <summary>
/// Dictionary of data by ordinal key. Equal when both hold the same keys with equal data.
/// </summary>
public class DataDictionary : AbstractData, IDataDictionary
{
    private readonly Dictionary<string, IData> _items;

    public DataDictionary()
    {
        _items = new Dictionary<string, IData>();
    }

    public DataDictionary(IDictionary<string, IData> items)
    {
        Check.ArgumentNotNull(items, nameof(items));

        _items = new Dictionary<string, IData>(items);
    }

    public virtual IData this[string key]
    {
        get => _items[key];
        set => _items[key] = value;
    }

    public ICollection<string> Keys => _items.Keys;

    public ICollection<IData> Values => _items.Values;

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public virtual void Add(string key, IData value) => _items.Add(key, value);

    public void Add(KeyValuePair<string, IData> item) => Add(item.Key, item.Value);

    public virtual void Clear() => _items.Clear();

    public bool Contains(KeyValuePair<string, IData> item) => ((ICollection<KeyValuePair<string, IData>>)_items).Contains(item);

    public bool ContainsKey(string key) => _items.ContainsKey(key);

    public void CopyTo(KeyValuePair<string, IData>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, IData>>)_items).CopyTo(array, arrayIndex);

    public virtual bool Remove(string key) => _items.Remove(key);

    /// <summary>
    /// Removes only when the key holds an equal value: with {"a": X}, Remove(("a", Y)) returns
    /// false and keeps the entry.
    /// </summary>
    public bool Remove(KeyValuePair<string, IData> item) => Contains(item) && Remove(item.Key);

    public bool TryGetValue(string key, out IData value) => _items.TryGetValue(key, out value!);

    public IEnumerator<KeyValuePair<string, IData>> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
            return true;

        // Equal counts plus every key of this dictionary found in the other mean both hold the
        // same keys.
        return obj is IDataDictionary other
            && other.Count == Count
            && _items.All(pair => other.TryGetValue(pair.Key, out var otherValue) && Equals(pair.Value, otherValue));
    }

    public override int GetHashCode()
    {
        // Order independent, like the equality.
        var hash = Count;
        // Values are left out, so dictionaries differing only in values collide, which equality
        // permits.
        foreach (var key in _items.Keys)
            hash ^= key.GetHashCode();
        return hash;
    }
}
