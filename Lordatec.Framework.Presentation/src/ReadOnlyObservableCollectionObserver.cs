using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Lordatec.Framework.Presentation.ReadOnlyCollections;

namespace Lordatec.Framework.Presentation
{
  /// <summary>
  /// An observer that follows an <see cref="IReadOnlyObservableCollection{T}"/>.
  /// </summary>
  public class ReadOnlyObservableCollectionObserver<T>
  {
    private readonly IReadOnlyObservableCollection<T> _collection;
    private readonly Action<T> _onItemAdded;
    private readonly Action<T> _onItemRemoved;
    private readonly List<T> _items;

    /// <summary>
    /// Creates a new instance of the <see cref="ReadOnlyObservableCollectionObserver{T}"/> class.
    /// </summary>
    /// <param name="collection">Collection to observe.</param>
    /// <param name="onItemAdded">Method that is invoked if an item is added.</param>
    /// <param name="onItemRemoved">Method that is invoked if an item is removed.</param>
    public ReadOnlyObservableCollectionObserver(IReadOnlyObservableCollection<T> collection, Action<T> onItemAdded,
      Action<T> onItemRemoved)
    {
      Check.ArgumentNotNull(collection, nameof(collection));
      Check.ArgumentNotNull(onItemAdded, nameof(onItemAdded));
      Check.ArgumentNotNull(onItemRemoved, nameof(onItemRemoved));

      _onItemAdded = onItemAdded;
      _onItemRemoved = onItemRemoved;
      _collection = collection;
      _items = new List<T>(collection);
      // Never unsubscribed in this type, so the collection keeps this observer alive.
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
        // Reset reports the previously known items as removed and the current contents as added.
        case NotifyCollectionChangedAction.Reset:
          RemoveItems(_items.ToArray());
          // The re-add step reads the observed collection itself, whatever the sender is.
          AddItems(_collection);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void AddItems(System.Collections.IEnumerable? items)
    {
      if (items is null)
        return;

      // Each item is cast to T, so a null item reaches the callbacks as a null or default value.
      foreach (T item in items)
      {
        _onItemAdded(item);
        _items.Add(item);
      }
    }

    private void RemoveItems(System.Collections.IEnumerable? items)
    {
      if (items is null)
        return;

      foreach (T item in items)
      {
        _onItemRemoved(item);
        _items.Remove(item);
      }
    }
  }
}
