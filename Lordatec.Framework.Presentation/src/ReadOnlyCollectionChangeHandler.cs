/*
 * Passes property-change handling from a read-only observable collection down to its items, so
 * each action given to AddHandler runs when the collection or any non-null item raises
 * PropertyChanged. The base class listens to the collection, and one PropertyChangeHandler per
 * item is kept in step with CollectionChanged events. Actions added later are pushed to existing
 * item handlers, and new item handlers copy the actions already registered. Dispose detaches from
 * the collection and disposes every item handler.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace Lordatec.Framework.Presentation
{
  /// <summary>
  /// Implements <see cref="PropertyChangeHandler"/> for a <see cref="ReadOnlyCollections.IReadOnlyObservableCollection{T}"/>.
  /// </summary>
  public class ReadOnlyCollectionChangeHandler<T> : PropertyChangeHandler
    where T : INotifyPropertyChanged
  {
    /// <summary>
    /// Holds one entry per non-null item being followed; an item present twice gets two entries.
    /// </summary>
    private readonly List<PropertyChangeHandler> _itemHandlers = [];

    /// <inheritdoc />
    public ReadOnlyCollectionChangeHandler(ReadOnlyCollections.IReadOnlyObservableCollection<T> collection)
      : base(collection)
    {
      Check.ArgumentNotNull(collection, nameof(collection));
      foreach (var notifyPropertyChanged in collection.Where(i => i is not null))
      {
        // These start with no actions; AddHandler later copies its actions into them.
        _itemHandlers.Add(new(notifyPropertyChanged));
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
        case NotifyCollectionChangedAction.Reset:
          RemoveAllItems();
          // If the sender is not this collection type, the cast yields null and AddItems adds
          // nothing, so no items are followed after the reset.
          var observableCollection = sender as ReadOnlyCollections.IReadOnlyObservableCollection<T>;
          AddItems(observableCollection);
          break;
        default:
          // Move and any other action reach here and throw.
          throw new ArgumentOutOfRangeException();
      }
    }

    private void AddItems(System.Collections.IEnumerable? items)
    {
      if (items is null)
        return;

      foreach (var notifyPropertyChanged in items.Cast<INotifyPropertyChanged>().WhereNotNull())
      {
        var handler = new PropertyChangeHandler(notifyPropertyChanged);
        _itemHandlers.Add(handler);
        // Only actions added through AddHandler are copied; property-specific handlers stay on the
        // collection alone.
        foreach (var action in Handlers)
        {
          handler.AddHandler(action);
        }
      }
    }

    private void RemoveItems(System.Collections.IEnumerable? items)
    {
      if (items is null)
        return;

      foreach (var item in items.Cast<INotifyPropertyChanged>().WhereNotNull())
      {
        // Matches by reference to the item each handler still observes, so each removed occurrence
        // drops one handler.
        var itemHandler = _itemHandlers.FirstOrDefault(h =>
          ReferenceEquals(h.NotifierReference.Target, item));
        if (itemHandler is not null)
        {
          _itemHandlers.Remove(itemHandler);
          itemHandler.Dispose();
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

    /// <inheritdoc />
    public override void AddHandler(Action handler)
    {
      base.AddHandler(handler);
      foreach (var itemHandler in _itemHandlers)
      {
        itemHandler.AddHandler(handler);
      }
    }

    /// <inheritdoc />
    public override void Dispose()
    {
      // The collection is held only weakly; if it is gone, there is no event to detach.
      if (NotifierReference.Target is ReadOnlyCollections.IReadOnlyObservableCollection<T> readOnlyCollection)
      {
        readOnlyCollection.CollectionChanged -= OnCollectionChanged;
      }

      RemoveAllItems();
      base.Dispose();
    }
  }
}
