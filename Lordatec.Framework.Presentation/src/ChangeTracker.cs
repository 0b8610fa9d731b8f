/*
 * Tracks edits of an object's properties and of registered child objects, committing or discarding
 * them together. Children are held only through weak references, so a child that is no longer
 * referenced elsewhere drops out of Dependencies without being removed. CommitChanges captures
 * this state before committing the children, while DiscardChanges resets the children before this
 * state. IsChanged also looks at the children, but GetChanges lists only this object's own
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Lordatec.Framework.Presentation;

public sealed class ChangeTracker : IProvideChanges, ITrackChanges
{
    /// <summary>
    /// Each WeakReference is a new object compared by reference, so adding the same dependency
    /// twice keeps two entries and it is then committed or discarded twice.
    /// </summary>
    private readonly HashSet<WeakReference> _dependencies = new();

    public ChangeTracker(ObservableState state)
    {
        State = state;
    }

    public ObservableState State { get; }

    private IEnumerable<IProvideChanges> Dependencies =>
        _dependencies.Select(weakRef => weakRef.Target).OfType<IProvideChanges>();

    public void CommitChanges()
    {
        State.Capture();
        Dependencies.ForEach(d => d.CommitChanges());
    }

    public void DiscardChanges()
    {
        Dependencies.ForEach(d => d.DiscardChanges());
        State.ResetToOriginal();
    }

    public PropertyChange[] GetChanges()
    {
        return State.TrackedProperties
            .Where(p => p.HasChanged())
            .Select(p => new PropertyChange(p.Name, p.OriginalValue, p.CurrentValue))
            .ToArray();
    }

    public bool IsChanged => State.IsChanged || Dependencies.Any(d => d.IsChanged);

    /// <summary>
    /// Builds the state from the object's properties that pass IsTrackedProperty.
    /// </summary>
    public static ChangeTracker ForObject(object objectToTrack)
    {
        var state = ObservableState.ForObject(objectToTrack, IsTrackedProperty);

        return new ChangeTracker(state);
    }

    public void AddDependency(IProvideChanges? dependency)
    {
        if (dependency != null)
        {
            _dependencies.Add(new WeakReference(dependency));
        }
    }

    /// <summary>
    /// The observer below is not stored; the collection's CollectionChanged subscription holds it,
    /// so it keeps adding and removing dependencies for as long as the collection lives.
    /// </summary>
    public void AddDependencyCollection<T>(ObservableCollection<T>? dependencyCollection) where T : class
    {
        if (dependencyCollection == null)
        {
            return;
        }

        // Items present now must be ITrackChanges; items added later are cast to IProvideChanges
        // instead, which throws if they do not implement it.
        foreach (var dependency in dependencyCollection)
        {
            Check.Argument(dependency is ITrackChanges,
                "Item in dependencyCollection does not implement {0}",
                nameof(ITrackChanges));
            _dependencies.Add(new WeakReference(dependency));
        }

        // ReSharper disable once ObjectCreationAsStatement - we need to keep reference
        new CollectionObserver<T>(dependencyCollection,
            d => AddDependency((IProvideChanges)d),
            d => RemoveDependency((IProvideChanges)d));
    }

    public void AddDependencyCollection<T>(ReadOnlyCollections.IReadOnlyObservableCollection<T>? dependencyCollection)
        where T : class
    {
        if (dependencyCollection == null)
        {
            return;
        }

        foreach (var dependency in dependencyCollection)
        {
            Check.Argument(dependency is ITrackChanges, "Item in dependencyCollection does not implement ITrackChanges");
            _dependencies.Add(new WeakReference(dependency));
        }

        // ReSharper disable once ObjectCreationAsStatement - we need to keep reference
        new ReadOnlyObservableCollectionObserver<T>(dependencyCollection,
            d => AddDependency((IProvideChanges)d),
            d => RemoveDependency((IProvideChanges)d));
    }

    /// <summary>
    /// Also drops every entry whose target is gone; null is ignored.
    /// </summary>
    public void RemoveDependency(IProvideChanges? dependency)
    {
        if (dependency != null)
        {
            _dependencies.RemoveWhere(weakRef => weakRef.Target == null || weakRef.Target == dependency);
        }
    }

    /// <summary>
    /// Excludes the special EditModel properties and any property carrying IgnoreChangesAttribute,
    /// looked up with inherit set to true.
    /// </summary>
    private static bool IsTrackedProperty(PropertyInfo propertyInfo)
    {
        return !EditModel.IsSpecialProperty(propertyInfo) &&
               !propertyInfo.IsCustomAttributeDefined<IgnoreChangesAttribute>(true);
    }
}
