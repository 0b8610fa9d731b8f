/*
 * Builds an IComparer from a DataItemSort. SortFunc is used when set. Otherwise ValueFunc strings
 * are compared case-insensitively under the current culture. If neither is set, all non-null items
 * compare as equal. For descending sorts the result is negated.
 */
using System.Globalization;

namespace Lordatec.Framework.Presentation.Razor;

internal sealed class ItemComparer<TItem> : IComparer<TItem>
{
  private readonly Comparison<TItem>? _comparison;
  private readonly bool _ascending;

  public static IComparer<TItem> From(DataItemSort<TItem> sort) => new ItemComparer<TItem>(sort);

  private ItemComparer(DataItemSort<TItem> sort)
  {
    _comparison = BuildComparison(sort);
    _ascending = sort.Ascending;
  }

  private static Comparison<TItem>? BuildComparison(DataItemSort<TItem> sort)
  {
    if (sort.SortFunc != null)
      return sort.SortFunc;

    if (sort.ValueFunc != null)
    {
      var valueFunc = sort.ValueFunc;
      return (TItem x, TItem y) => string.Compare(valueFunc(x), valueFunc(y), CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
    }

    return null;
  }

  public int Compare(TItem? x, TItem? y)
  {
    if (x == null && y == null)
      return 0;

    // Nulls are handled before the comparison is applied. In ascending order Compare(null, a) is
    // -1, so nulls come first; in descending order it is 1, so nulls come last.
    if (x == null)
      return _ascending ? -1 : 1;

    if (y == null)
      return _ascending ? 1 : -1;

    var result = _comparison?.Invoke(x, y) ?? 0;

    return _ascending ? result : -result;
  }
}
