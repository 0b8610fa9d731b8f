namespace Lordatec.Framework;

using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

public static class EnumerableExtensions
{
    /// <summary>
    /// Ruft für alle Elemente einer Section die übergebene Aktion auf.
    /// </summary>
    /// <remarks>Kann bei Nichteinhaltung der Vorbedingungen (noch) mit einer <see cref="InvalidOperationException"/> enden.</remarks>
    /// <param name="enumerable">Aufzählung von Elementen.</param>
    /// <param name="action">Auf Elemente anzuwendende Aktion.</param>
    /// <typeparam name="T">Elementtyp.</typeparam>
    [DebuggerStepThrough]
    public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
    {
        Check.ArgumentNotNull(enumerable,nameof(enumerable));
        Check.ArgumentNotNull(action,nameof(action));

        // Runs immediately, unlike Do, which is lazy.
        foreach (var element in enumerable)
            action(element);
    }

    /// <summary>
    /// Ruft für alle Elemente einer Section die übergebene Aktion auf und gibt 
    /// diese Elemente weiter.
    /// </summary>
    /// <remarks>Kann bei Nichteinhaltung der Vorbedingungen (noch) mit einer <see cref="InvalidOperationException"/> enden.</remarks>
    /// <param name="enumerable">Aufzählung von Elementen.</param>
    /// <param name="action">Auf Elemente anzuwendende Aktion.</param>
    /// <typeparam name="T">Elementtyp.</typeparam>
    [DebuggerStepThrough]
    public static IEnumerable<T> Do<T>(this IEnumerable<T> enumerable, Action<T> action)
    {
        Check.ArgumentNotNull(enumerable,nameof(enumerable));
        Check.ArgumentNotNull(action,nameof(action));

        // Deferred: the checks and the action run only when the result is enumerated, once per
        // enumeration.
        foreach (var element in enumerable)
        {
            action(element);
            yield return element;
        }
    }

    /// <summary>
    /// Nur Elemente, die nicht <see langword="null"/> sind.
    /// </summary>
    /// <param name="enumerable">Zu filternde Elemente.</param>
    /// <typeparam name="T">Elementtyp.</typeparam>
    /// <returns>Anemeration der von <see langword="null"/> verschiedenen Elemente.</returns>
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> enumerable)
    {
        Check.ArgumentNotNull(enumerable,nameof(enumerable));

        return enumerable.Where(element => element != null )!;
    }

    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> enumerable) where T : struct
    {
        Check.ArgumentNotNull(enumerable,nameof(enumerable));

        // The struct overload unwraps Nullable values instead of just filtering them.
        return enumerable.Where(element => element.HasValue).Select(e => e.Value);
    }

    public static IEnumerable<T> SelectValues<T>(this IEnumerable<T?> enumerable) where T: struct
    {
        Check.ArgumentNotNull(enumerable,nameof(enumerable));

        return enumerable.WhereNotNull();
    }

    /// <summary>
    /// Anhängen von Elementen.
    /// </summary>
    /// <param name="enumerable">Aufzählung.</param>
    /// <param name="elements">Anzuhängende Elemente.</param>
    /// <typeparam name="T">Typ des Elements.</typeparam>
    /// <returns>Aufzählung.</returns>
    public static IEnumerable<T> Append<T>(this IEnumerable<T> enumerable, params T[] elements)
    {
        Check.ArgumentNotNull(elements,nameof(elements));
        Check.ArgumentNotNull(enumerable,nameof(enumerable));

        return enumerable.Concat(elements);
    }

    /// <summary>
    /// Voranstellen von Elementen.
    /// </summary>
    /// <param name="enumerable">Aufzählung.</param>
    /// <param name="elements">Voranzustellende Elemente.</param>
    /// <typeparam name="T">Typ des Elements.</typeparam>
    /// <returns>Aufzählung.</returns>
    public static IEnumerable<T> Prepend<T>(this IEnumerable<T> enumerable, params T[] elements)
    {
        // As an iterator, these checks run only when enumeration starts, not at the call.
        Check.State(enumerable != null, nameof(enumerable));
        Check.State(elements != null, nameof(enumerable));

        foreach (var element in elements)
        {
            yield return element;
        }

        foreach (var element in enumerable)
        {
            yield return element;
        }
    }

    /// <summary>
    /// Ermittelt den Index des ersten Elements, das dem Prüfkriterium genügt.
    /// </summary>
    /// <param name="enumerable">Aufzählung.</param>
    /// <param name="predicate">Prüfkriterium.</param>
    /// <typeparam name="T">Typ des Elements.</typeparam>
    /// <returns>Index oder <c>-1</c>.</returns>
    public static int IndexOf<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
    {
        Check.ArgumentNotNull(enumerable,nameof(enumerable));
        Check.ArgumentNotNull(predicate,nameof(predicate));

        var index = 0;
        foreach (var value in enumerable)
        {
            if (predicate(value))
                return index;

            index += 1;
        }

        return -1;
    }

    public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IEnumerable<T>? enumerable)
    {
        return (enumerable == null) || !enumerable.Any();
    }

    public static bool IsNotNullOrEmpty<T>([NotNullWhen(true)] this IEnumerable<T>? enumerable)
    {
        return (enumerable != null) && enumerable.Any();
    }

    public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
    {
        Check.ArgumentNotNull(enumerable,nameof(enumerable));

        // Collections answer from Count without enumerating; other sequences are enumerated up to
        // the first element.
        switch (enumerable)
        {
            case ICollection<T> collection:
                return collection.Count <= 0;

            case ICollection collection:
                return collection.Count <= 0;

            default:
                return !enumerable.Any();
        }
    }

    public static IEnumerable<T> Except<T>(this IEnumerable<T> collection, params T[]? exclude)
    {
        Check.ArgumentNotNull(collection, nameof(collection));
        Check.ArgumentNotNull(exclude, nameof(collection));

        // Enumerable.Except also removes duplicates from the result.
        return Enumerable.Except(collection, exclude!);
    }

    public static IEnumerable<TSource> Subtract<TSource>(this IEnumerable<TSource> left, IEnumerable<TSource> right)
    {
        Check.ArgumentNotNull(left, nameof(left));
        Check.ArgumentNotNull(right, nameof(right));

        var copy = new List<TSource>(left);

        // Each item in right removes only one equal occurrence, so {1,1,2} minus {1} gives {1,2}.
        right.ForEach(item => copy.Remove(item));

        return copy;
    }

    /// <summary>
    /// Prüfung, ob beide Sammlungen dieselben Elemente enthalten.
    /// </summary>
    /// <param name="collection">Erste Sammlung.</param>
    /// <param name="compare">Vergleichssammlung.</param>
    /// <param name="comparer">Vergleichsobjekt.</param>
    /// <typeparam name="T">Elementtyp.</typeparam>
    /// <returns>Prüfungsergebnis.</returns>
    public static bool HasSameSetOfObjectsThan<T>(this IEnumerable<T> collection, IEnumerable<T> compare, IEqualityComparer<T>? comparer=null)
    {
        Check.ArgumentNotNull(collection, nameof(collection));
        Check.ArgumentNotNull(compare, nameof(compare));

        var c1 = collection.ToList();
        var c2 = compare.ToList();

        // Compares as sets plus count, so {1,1,2} and {1,2,2} count as equal.
        return (c1.Count == c2.Count) &&
                c1.Except(c2, comparer).IsEmpty() &&
                c2.Except(c1, comparer).IsEmpty();
    }

    /// <summary>
    /// Prüft auf doppelt vorhandene Schlüsselelemente und gibt diese zurück.
    /// </summary>
    /// <typeparam name="TKey">Schlüsseltyp, nach dem Duplikate aussortiert werden.</typeparam>
    /// <typeparam name="TSource">Listenelementetyp.</typeparam>
    /// <param name="collection">Prüfbare Liste.</param>
    /// <param name="keySelector">Funktion zur Auswahl des Schlüssels.</param>
    /// <returns>Liste von doppelten Elementen.</returns>
    public static IEnumerable<TSource> Duplicates<TKey, TSource>(this IEnumerable<TSource> collection, Func<TSource, TKey> keySelector)
    {
        Check.ArgumentNotNull(collection, nameof(collection));
        Check.ArgumentNotNull(keySelector, nameof(keySelector));

        // Returns every element whose key occurs more than once, each element only once.
        return collection.GroupBy(keySelector).Where(group => group.Skip(1).Any()).SelectMany(group => group).Distinct();
    }
}
