using System.Collections.ObjectModel;

namespace Lordatec.Framework.Presentation
{
  /// <summary>
  /// Sorted <see cref="ObservableCollection{T}"/>
  /// </summary>
  /// <typeparam name="T">Type of item</typeparam>
  public class SortedObservableCollection<T> : ObservableCollection<T>, ISortedCollection<T>
  {
    /// <summary>
    /// Creates a new instance of <see cref="SortedObservableCollection{T}"/>.
    /// </summary>
    /// <param name="comparer">Comparer to be used for sorting the items</param>
    public SortedObservableCollection(IComparer<T>? comparer = null)
    {
      // With no comparer given, the default comparer for T sets the order.
      Comparer = comparer ?? Comparer<T>.Default;
    }

    /// <summary>
    /// Creates a new instance of <see cref="SortedObservableCollection{T}"/>.
    /// </summary>
    /// <param name="comparison">Comparer to be used for sorting the items</param>
    public SortedObservableCollection(Comparison<T> comparison) : this(Comparer<T>.Create(comparison))
    {
    }

    /// <inheritdoc />
    public IComparer<T> Comparer { get; }

    /// <inheritdoc />
    protected override void InsertItem(int index, T item)
    {
      // The requested index is ignored; every item goes in at the position the comparer decides,
      // so Add and Insert behave the same.
      var sortedItemIndex = ISortedCollection<T>.GetSortedItemIndex(this, item, false);
      base.InsertItem(sortedItemIndex, item);
    }
  }
}
