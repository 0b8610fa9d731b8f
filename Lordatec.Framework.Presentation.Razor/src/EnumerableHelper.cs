namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
///   Enthält Hilfsmethoden, um das Ergebnis einer LINQ-Abfrage zu konvertieren. In den meisten Fällen wird ein
///   <see cref="IEnumerable{T}" /> zurückgegeben, was allerdings ineffizient ist wenn man iterieren will. Mit diesem
///   Helper kann man bestimmte Datentypen festlegen.
/// </summary>
internal static class EnumerableHelper
{
  /// <summary>
  ///   Es wird sichergestellt, dass das als Parameter angegebene Objekt ein <see cref="IReadOnlyCollection{T}" /> ist.
  /// </summary>
  internal static IReadOnlyCollection<T> ReadOnlyCollectionFrom<T>(this IEnumerable<T> source)
  {
    // An existing read-only collection is returned without copying, a null source gives the shared
    // empty collection, and anything else is materialized once into a list.
    return source as IReadOnlyCollection<T> ?? source?.ToList() ?? EnumerableHelper<T>.EmptyCollection;
  }
}
