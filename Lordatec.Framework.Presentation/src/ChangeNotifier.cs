/*
 * Collects property changes of an ObservableState and announces them through a callback, and lets
 * callers hook that announcement or other actions to change events of other objects and
 * collections. NotifyChanges asks every tracked property to refresh its original value and marks
 * those that report a change. It then clears each mark and passes the property name to the
 * callback. MarkPropertyAsChanged only sets a mark, so that name is announced on the next
 * NotifyChanges call. Subscriptions live in one ChangeHandlerCollection with a single handler per
 * observed object, created on first use and disposed on unsubscribe or, during a later lookup,
 * once its object is gone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;

namespace Lordatec.Framework.Presentation;

[DebuggerStepThrough]
public sealed class ChangeNotifier
{
    /// <summary>
    /// Receives each changed property name, once per marked property in every NotifyChanges call.
    /// </summary>
    private readonly Action<string> _changeCallback;
    /// <summary>
    /// Owns every handler created by the Subscribe methods; each stays registered until
    /// UnsubscribeChanged, or until its object is gone and a lookup prunes it.
    /// </summary>
    private readonly ChangeHandlerCollection _propertyChangeHandlers = new();

    /// <param name="changeCallback">Normally this is RaisePropertyChanged(...)</param>
    public ChangeNotifier(ObservableState state, Action<string> changeCallback)
    {
        Check.ArgumentNotNull(state, nameof(state));
        Check.ArgumentNotNull(changeCallback, nameof(changeCallback));

        State = state;
        _changeCallback = changeCallback;
    }

    public ObservableState State { get; }

    public void NotifyChanges()
    {
        // A pass that refreshes nothing ends the loop; otherwise at most 11 passes run, because
        // the check follows the increment: after pass 11 refreshCount is 11, which is the first
        // value above 10.
        const int MaxRefreshCount = 10;
        var refreshCount = 0;

        int refreshedProperties;
        do
        {
            refreshedProperties = 0;
            // Passes repeat until a full pass refreshes nothing, so values that changed while an
            // earlier pass ran are still picked up.
            foreach (var trackedProperty in State.TrackedProperties)
            {
                if (trackedProperty.TryRefreshOriginal())
                {
                    trackedProperty.MarkedAsChanged = true;
                    refreshedProperties++;
                }
            }

            refreshCount++;
            // Hitting the cap stops refreshing, and the marked properties are still announced below.
            if (refreshCount > MaxRefreshCount)
            {
                // sometimes a parsed date or number is changed.... we don't want to end in an endless loop

                break;
            }
        } while (refreshedProperties > 0);

        // Marks set by MarkPropertyAsChanged are announced here too, even when no refresh
        // happened. Each mark is cleared before its callback runs, so a property is announced once
        // per call and not again on the next call unless it is marked anew.
        foreach (var trackedProperty in GetChangedProperties())
        {
            trackedProperty.MarkedAsChanged = false;
            _changeCallback(trackedProperty.Name);
        }
    }

    /// <summary>
    /// A null dependency is ignored; any change on the object then runs NotifyChanges.
    /// </summary>
    public void SubscribeChanged(INotifyPropertyChanged dependency)
    {
        if (dependency == null)
        {
            return;
        }

        var handler = GetOrAddPropertyChangeHandlerFor(dependency);

        handler.AddHandler(NotifyChanges);
    }

    /// <summary>
    /// The action is checked before the dependency, so a null action throws even when the
    /// dependency is null.
    /// </summary>
    public void SubscribeChanged(INotifyPropertyChanged dependency, Action changedHandler)
    {
        Check.ArgumentNotNull(changedHandler, nameof(changedHandler));
        if (dependency == null)
        {
            return;
        }

        var handler = GetOrAddPropertyChangeHandlerFor(dependency);

        handler.AddHandler(changedHandler);
    }

    /// <summary>
    /// Registers the action under the property path taken from the expression, on the same
    /// per-object handler the other overloads use; expression and action are checked even for a
    /// null dependency.
    /// </summary>
    public void SubscribeChanged<TModel>(
        TModel dependency,
        Expression<Func<TModel, object>> propertyExpression,
        Action changedHandler) where TModel : class, INotifyPropertyChanged
    {
        Check.ArgumentNotNull(propertyExpression, nameof(propertyExpression));
        Check.ArgumentNotNull(changedHandler, nameof(changedHandler));

        if (dependency == null)
        {
            return;
        }

        var propertyPath = propertyExpression.GetPropertyPath();

        var handler = GetOrAddPropertyChangeHandlerFor(dependency);

        handler.AddPropertyHandler(propertyPath, changedHandler);
    }

    /// <summary>
    /// Each collection overload builds a collection handler the first time an instance is seen; the
    /// overloads without an action subscribe NotifyChanges.
    /// </summary>
    public void SubscribeCollectionChanged<T>(ObservableCollection<T>? dependencyCollection)
        where T : class, INotifyPropertyChanged
    {
        if (dependencyCollection == null)
        {
            return;
        }

        var handler = GetOrAddCollectionChangeHandlerFor(dependencyCollection);

        handler.AddHandler(NotifyChanges);
    }

    public void SubscribeCollectionChanged<T>(ObservableCollection<T>? dependencyCollection, Action changedHandler)
        where T : class, INotifyPropertyChanged
    {
        if (dependencyCollection == null)
        {
            return;
        }

        var handler = GetOrAddCollectionChangeHandlerFor(dependencyCollection);

        handler.AddHandler(changedHandler);
    }

    public void SubscribeCollectionChanged<T>(
        ReadOnlyCollections.IReadOnlyObservableCollection<T>? dependencyCollection) where T : INotifyPropertyChanged
    {
        if (dependencyCollection == null)
        {
            return;
        }

        var handler = GetOrAddCollectionChangeHandlerFor(dependencyCollection);

        handler.AddHandler(NotifyChanges);
    }

    public void SubscribeCollectionChanged<T>(
        ReadOnlyCollections.IReadOnlyObservableCollection<T>? dependencyCollection, Action changedHandler)
        where T : INotifyPropertyChanged
    {
        if (dependencyCollection == null)
        {
            return;
        }

        var handler = GetOrAddCollectionChangeHandlerFor(dependencyCollection);

        handler.AddHandler(changedHandler);
    }

    /// <summary>
    /// Removes and disposes the whole handler for the object, so every action subscribed to it
    /// through any overload stops; an object without a handler is ignored.
    /// </summary>
    public void UnsubscribeChanged(INotifyPropertyChanged dependency)
    {
        if (dependency == null)
        {
            return;
        }

        _propertyChangeHandlers.Remove(dependency);
    }

    /// <summary>
    /// Only the first tracked property with that name is marked, and an unknown name is ignored.
    /// </summary>
    public void MarkPropertyAsChanged(string propertyName)
    {
        var trackedProperty = State.TrackedProperties.FirstOrDefault(tp => tp.Name == propertyName);
        if (trackedProperty != null)
        {
            trackedProperty.MarkedAsChanged = true;
        }
    }

    private PropertyChangeHandler GetOrAddPropertyChangeHandlerFor(INotifyPropertyChanged dependency)
    {
        return _propertyChangeHandlers.GetOrAddPropertyChangeHandler(dependency);
    }

    private PropertyChangeHandler GetOrAddCollectionChangeHandlerFor<T>(ObservableCollection<T> dependency)
        where T : class, INotifyPropertyChanged
    {
        return _propertyChangeHandlers.GetOrAddCollectionChangeHandlerFor(dependency);
    }

    private PropertyChangeHandler GetOrAddCollectionChangeHandlerFor<T>(
        ReadOnlyCollections.IReadOnlyObservableCollection<T> dependency) where T : INotifyPropertyChanged
    {
        return _propertyChangeHandlers.GetOrAddCollectionChangeHandlerFor(dependency);
    }

    /// <summary>
    /// Lazy filter, evaluated when it is enumerated.
    /// </summary>
    private IEnumerable<TrackedProperty> GetChangedProperties()
    {
        return State.TrackedProperties.Where(tp => tp.MarkedAsChanged);
    }

    /// <summary>
    /// All three GetOrAdd methods search this one list, so the first handler created for an object
    /// is returned later whatever kind is asked for: a collection first passed to SubscribeChanged
    /// keeps its plain PropertyChangeHandler.
    /// </summary>
    private sealed class ChangeHandlerCollection
    {
        private readonly List<PropertyChangeHandler> _handlers = new();

        public void Remove(INotifyPropertyChanged dependency)
        {
            var handler = HandlerForDependency(dependency);
            if (handler == null)
            {
                return;
            }

            _handlers.Remove(handler);
            handler.Dispose();
        }

        public PropertyChangeHandler GetOrAddPropertyChangeHandler(INotifyPropertyChanged dependency)
        {
            var handler = HandlerForDependency(dependency);

            if (handler != null)
            {
                return handler;
            }

            handler = new PropertyChangeHandler(dependency);
            _handlers.Add(handler);

            return handler;
        }

        public PropertyChangeHandler GetOrAddCollectionChangeHandlerFor<T>(ObservableCollection<T> dependency)
            where T : class, INotifyPropertyChanged
        {
            var handler = HandlerForDependency(dependency);

            if (handler != null)
            {
                return handler;
            }

            handler = new CollectionChangeHandler<T>(dependency);
            _handlers.Add(handler);

            return handler;
        }

        public PropertyChangeHandler GetOrAddCollectionChangeHandlerFor<T>(
            ReadOnlyCollections.IReadOnlyObservableCollection<T> dependency) where T : INotifyPropertyChanged
        {
            var handler = HandlerForDependency(dependency);

            if (handler != null)
            {
                return handler;
            }

            handler = new ReadOnlyCollectionChangeHandler<T>(dependency);
            _handlers.Add(handler);

            return handler;
        }

        private PropertyChangeHandler? HandlerForDependency(INotifyPropertyChanged dependency)
        {
            PropertyChangeHandler? checkHandler = null;
            // Iterates a copy so handlers whose object is gone can be removed and disposed during
            // the same scan; every lookup prunes them this way. Objects are compared by reference.
            foreach (var handler in _handlers.ToList())
            {
                var handlerDependency = handler.NotifierReference.Target;
                if (handlerDependency == null)
                {
                    _handlers.Remove(handler);
                    handler.Dispose();
                }
                else if (handlerDependency == dependency)
                {
                    checkHandler = handler;
                }
            }

            return checkHandler;
        }
    }
}
