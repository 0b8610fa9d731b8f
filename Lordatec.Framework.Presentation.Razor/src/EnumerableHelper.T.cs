/*
 * Caches one shared empty read-only collection for each element type T.
 */
namespace Lordatec.Framework.Presentation.Razor;

internal static class EnumerableHelper<T>
{
  internal static readonly IReadOnlyCollection<T> EmptyCollection = Array.Empty<T>();
}
