/*
 * Reports each item added to or removed from an ObservableCollection to two callbacks. A private
 * copy of the items is kept because a Reset event carries no removed items, so the copy is the
 * only record of what to report as removed. The observer stays reachable through the collection's
 * event subscription and never unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Lordatec.Framework.Presentation;

public class CollectionObserver<T>
{
    private readonly ObservableCollection<T> _collection;
    private readonly Action<T> _onItemAdded;
    private readonly Action<T> _onItemRemoved;
    /// <summary>
    /// Changed only after the matching callback returns, so an item whose callback throws is not
    /// recorded as added or removed.
    /// </summary>
    private readonly List<T> _items;

    public CollectionObserver(ObservableCollection<T> collection, Action<T> onItemAdded, Action<T> onItemRemoved)
    {
        Check.ArgumentNotNull(collection, nameof(collection));
        Check.ArgumentNotNull(onItemAdded, nameof(onItemAdded));
        Check.ArgumentNotNull(onItemRemoved, nameof(onItemRemoved));

        _onItemAdded = onItemAdded;
        _onItemRemoved = onItemRemoved;

        _collection = collection;
        _items = new List<T>(collection);
        _collection.CollectionChanged += OnCollectionChanged;
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
    {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                AddItems(args.NewItems);
                break;
            case NotifyCollectionChangedAction.Remove:
                RemoveItems(args.OldItems);
                break;
            case NotifyCollectionChangedAction.Replace:
                RemoveItems(args.OldItems);
                AddItems(args.NewItems);
                break;
            // The array copy is needed because RemoveItems removes from _items while iterating; a
            // sender that is not an ObservableCollection<T> leaves nothing re-added.
            case NotifyCollectionChangedAction.Reset:
                // On Reset, removal is reported for the previously known items and then each item
                // now in the collection is reported as added.
                RemoveItems(_items.ToArray());
                var collection = sender as ObservableCollection<T>;
                AddItems(collection);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void AddItems(IEnumerable? items)
    {
        if (items == null)
        {
            return;
        }

        foreach (T item in items)
        {
            _onItemAdded(item);
            _items.Add(item);
        }
    }

    private void RemoveItems(IEnumerable? items)
    {
        if (items == null)
        {
            return;
        }

        // Removes the first equal entry for each removed item, so duplicate items are taken out
        // one occurrence at a time.
        foreach (T item in items)
        {
            _onItemRemoved(item);
            _items.Remove(item);
        }
    }
}
