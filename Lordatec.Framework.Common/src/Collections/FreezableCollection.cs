/*
 * Collection that guards each insert, replace, remove and clear with a frozen check, so the
 * contents stay fixed once Freeze is called; freezing is one-way, since nothing sets IsFrozen back
 * to false.
 */
using System.Collections.ObjectModel;

namespace Lordatec.Framework.Common.Collections
{
    /// <summary>
    /// Collection that can be changed until <see cref="Freeze"/> is called; afterwards every change
    /// throws <see cref="InvalidOperationException"/>.
    /// </summary>
    public class FreezableCollection<T> : Collection<T>
    {
        public FreezableCollection()
        {
        }

        /// <summary>
        /// The items are copied to a new list first, so later changes to the source sequence do not
        /// reach this collection.
        /// </summary>
        public FreezableCollection(IEnumerable<T> items)
            : base(items.ToList())
        {
        }

        public bool IsFrozen { get; private set; }

        public void Freeze()
        {
            IsFrozen = true;
        }

        /// <summary>
        /// Collection&lt;T&gt;'s Add, Insert, indexer setter, Remove and Clear all end in these
        /// four overrides, so guarding them covers every public change.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            CheckNotFrozen();
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            CheckNotFrozen();
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            CheckNotFrozen();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            CheckNotFrozen();
            base.ClearItems();
        }

        private void CheckNotFrozen()
        {
            Check.State(!IsFrozen, "The collection is frozen and can not be changed.");
        }
    }
}
