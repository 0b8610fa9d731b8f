using System.Collections.Specialized;
using System.ComponentModel;

namespace Lordatec.Framework.Presentation.ReadOnlyCollections
{
    /// <summary>
    /// A read-only view of a collection that reports when items are added, removed or replaced.
    /// </summary>
    public interface IReadOnlyObservableCollection<out T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }
}
