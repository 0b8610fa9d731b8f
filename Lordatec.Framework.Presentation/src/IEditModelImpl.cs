/*
 * A model-change callback delegate and the interface that edit model implementations expose,
 * giving access to their notifier, tracker and validator.
 */
using System.ComponentModel;

namespace Lordatec.Framework.Presentation
{
    public delegate void ModelChangeCallback(object model, ModelChangeType type);

    /// <summary>
    /// WPF classes need implement the given interfaces. 
    /// </summary>
    public interface IEditModelImpl : IEditModel, INotifyPropertyChanged, ITrackChanges, IValidatable
    {
        ChangeNotifier GetChangeNotifier();
        ChangeTracker GetChangeTracker();
        ChangeValidator GetChangeValidator();

        void NotifyChanged(string propertyName);
    }
}
