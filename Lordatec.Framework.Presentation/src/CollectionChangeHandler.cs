/*
 * Extends the per-object change handler to an ObservableCollection by keeping one
 * PropertyChangeHandler per non-null item. Every action added to the collection handler is also
 * added to each item handler, both for items present and for items added later, so a property
 * change on any item runs it. Collection events keep the item handlers in step with the contents.
 * Dispose unhooks from the collection and disposes all item handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Lordatec.Framework.Presentation.ReadOnlyCollections;

namespace Lordatec.Framework.Presentation;

public class CollectionChangeHandler<T> : PropertyChangeHandler where T : class, INotifyPropertyChanged
{
    private readonly List<PropertyChangeHandler> _itemHandlers = new();

    public CollectionChangeHandler(ObservableCollection<T>? collection) : base(collection)
    {
        Check.ArgumentNotNull(collection, nameof(collection));

        foreach (var item in collection!.WhereNotNull())
        {
            _itemHandlers.Add(new PropertyChangeHandler(item));
        }

        collection.CollectionChanged += OnCollectionChanged;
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
            // Reset rebuilds from the sender's current items; if the sender is not an
            // ObservableCollection<T>, no items are re-added.
            case NotifyCollectionChangedAction.Reset:
                RemoveAllItems();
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

        // Null items are skipped; each new item handler receives every action registered on this
        // handler so far.
        foreach (var item in items.Cast<INotifyPropertyChanged>().WhereNotNull())
        {
            var handler = new PropertyChangeHandler(item);
            _itemHandlers.Add(handler);

            foreach (var changedHandler in Handlers)
            {
                handler.AddHandler(changedHandler);
            }
        }
    }

    private void RemoveItems(IEnumerable? items)
    {
        if (items == null)
        {
            return;
        }

        foreach (var item in items.Cast<INotifyPropertyChanged>().WhereNotNull())
        {
            // Items are matched by reference; an item held twice has two handlers, and each
            // removed occurrence disposes one of them.
            var handler = _itemHandlers.FirstOrDefault(h => h.NotifierReference.Target == item);
            if (handler != null)
            {
                _itemHandlers.Remove(handler);
                handler.Dispose();
            }
        }
    }

    private void RemoveAllItems()
    {
        foreach (var handler in _itemHandlers)
        {
            handler.Dispose();
        }

        _itemHandlers.Clear();
    }

    public override void AddHandler(Action handler)
    {
        base.AddHandler(handler);

        foreach (var itemHandler in _itemHandlers)
        {
            itemHandler.AddHandler(handler);
        }
    }

    public override void Dispose()
    {
        // Unhooks only when the collection is still alive; item handlers are disposed either way.
        var collection = NotifierReference.Target as ObservableCollection<T>;
        if (collection != null)
        {
            collection.CollectionChanged -= OnCollectionChanged;
        }

        RemoveAllItems();

        base.Dispose();
    }
}
