namespace Lordatec.Framework;

public static class CollectionExtensions
{
    public static ICollection<T> AddRange<T>(this ICollection<T> src, IEnumerable<T> collection)
    {
        // List<T> takes its bulk AddRange; the same src instance is returned either way for
        // chaining.
        if (src is List<T> list)
        {
            list.AddRange(collection);
            return src;
        }

        foreach (var value in collection)
            src.Add(value);
        return src;
    }

    /// <summary>
    /// Prüft, ob die Liste leer ist.
    /// </summary>
    /// <param name="collection"> Prüfbare Liste.</param>
    /// <typeparam name="T">Listentyp.</typeparam>
    /// <returns>Ergebnis der Prüfung.</returns>
    public static bool IsEmpty<T>(this ICollection<T> collection)
    {
        return collection.Count <= 0;
    }

    /// <summary>
    /// Entfernt alle Elemente einer Section, die bestimmten Kriterien genügen.
    /// </summary>
    /// <param name="collection">Verarbeitete Sammlung.</param>
    /// <param name="predicate">Filterkriterium.</param>
    /// <typeparam name="T">Elementtyp.</typeparam>
    public static void RemoveAll<T>(this ICollection<T> collection, Func<T, bool> predicate)
    {
        Check.ArgumentNotNull(collection, nameof(collection));
        Check.ArgumentNotNull(predicate, nameof(predicate));

        // Matches are copied to a list first so removal does not alter the collection while it is
        // enumerated; each Remove drops one equal element.
        foreach (var element in collection.Where(predicate).ToList())
            collection.Remove(element);
    }

    /// <summary>
    /// Liefert eine vollständig veränderbare Kopie eines Dictionary.
    /// </summary>
    /// <param name="readOnlyDictionary">Dictionary.</param>
    /// <typeparam name="TKey">Schlüsseltyp.</typeparam>
    /// <typeparam name="TValue">Werttyp.</typeparam>
    /// <returns>Veränderbare Kopie.</returns>
    public static Dictionary<TKey, TValue>? UnsafeRemoveReadonly<TKey,TValue>(this IReadOnlyDictionary<TKey,TValue> readOnlyDictionary) 
    {
        if (readOnlyDictionary == null)
            return null;

        // A Dictionary passed in is returned as the same instance, so changes to the result also
        // change the source; only other implementations get copied.
        return readOnlyDictionary as Dictionary<TKey, TValue> ?? readOnlyDictionary.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    /// <summary>
    /// Liefert eine Kopie eines Dictionary.
    /// </summary>
    /// <param name="readOnlyDictionary">Dictionary.</param>
    /// <typeparam name="TKey">Schlüsseltyp.</typeparam>
    /// <typeparam name="TValue">Werttyp.</typeparam>
    /// <returns>Veränderbare Kopie.</returns>
    public static Dictionary<TKey, TValue>? RemoveReadonly<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue>? readOnlyDictionary)
    {
        // Always a new dictionary, so the source is never changed through the result.
        return readOnlyDictionary?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }
}
