namespace Lordatec.Framework.Presentation
{
    /// <summary>
    /// A collection whose items are kept in the order of <see cref="Comparer"/>.
    /// </summary>
    public interface ISortedCollection<T> : IReadOnlyList<T>
    {
        /// <summary>
        /// Comparer that sets the order of the items.
        /// </summary>
        IComparer<T> Comparer { get; }

        /// <summary>
        /// Finds by binary search the index at which <paramref name="item"/> belongs.
        /// </summary>
        /// <param name="collection">The sorted collection.</param>
        /// <param name="item">The item to place.</param>
        /// <param name="beforeEqualItems">True to place the item before the items that compare equal to it,
        /// false to place it after them.</param>
        static int GetSortedItemIndex(ISortedCollection<T> collection, T item, bool beforeEqualItems)
        {
            var low = 0;
            var high = collection.Count;
            while (low < high)
            {
                var middle = low + (high - low) / 2;
                var result = collection.Comparer.Compare(collection[middle], item);
                if (result < 0 || (result == 0 && !beforeEqualItems))
                    low = middle + 1;
                else
                    high = middle;
            }

            return low;
        }
    }
}
