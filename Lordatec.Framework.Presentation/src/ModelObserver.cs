/*
 * Watches a whole graph of models and feeds one shared callback. Each observer keeps a
 * NestedObserver for every observable property of its subject, and, when the subject is a
 * collection, a child observer for each item that implements INotifyPropertyChanged. Property and
 * collection changes anywhere in the tree reach the callback as PropertyChanged, and models
 * entering or leaving the graph arrive as NestedModelAdded or NestedModelRemoved. Each observer
 * knows its ancestors' subjects, which stops reference cycles from recursing without end. Dispose
 * detaches handlers down the tree.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using Lordatec.Framework.Common;

namespace Lordatec.Framework.Presentation
{
   public sealed class ModelObserver : IDisposable
   {
      private readonly Dictionary<string, NestedObserver> _nestedObservers = new();
      private readonly Func<PropertyInfo, bool>? _filterProperty;
      private readonly ModelChangeCallback _callback;
      private readonly List<ModelObserver>? _collectionObservers;
      /// <summary>
      /// A reference-equality set holding the subject and every ancestor subject. NestedObserver
      /// creates no observer for a value already in it. For example, a child's back-reference to
      /// its parent finds the parent in the child's set, so that reference is not observed again.
      /// </summary>
      private readonly HashSet<object> _parents;

      public ModelObserver( INotifyPropertyChanged subject, ModelChangeCallback callback, Func<PropertyInfo, bool>? filterProperty = null )
         : this( subject, callback, parent: null, filterProperty )
      {
      }

      private ModelObserver( INotifyPropertyChanged subject, ModelChangeCallback callback, ModelObserver? parent,
                            Func<PropertyInfo, bool>? filterProperty )
      {
         Check.ArgumentNotNull( subject, nameof( subject ) );
         Check.ArgumentNotNull( callback, nameof( callback ) );
         Subject = subject;

         _parents = new HashSet<object>( ReferenceEqualityComparer<object>.Instance ) { subject };
         _filterProperty = filterProperty;
         _callback = callback;

         if ( parent != null )
         {
            _parents.AddRange( parent._parents );
         }

         foreach ( var property in ObservableState.ObservablePropertiesFor( subject.GetType() ) )
         {
            // A property is skipped when its type is reported immutable, or when the filter
            // returns true; here true means exclude.
            if ( property.PropertyType.IsImmutableType() ) continue;
            if ( filterProperty?.Invoke( property ) == true ) continue;

            // A name can occur twice, for example a public property and an explicitly implemented
            // interface property with the same name. The first one wins.
            if ( _nestedObservers.ContainsKey( property.Name ) ) continue;
            _nestedObservers.Add( property.Name, new NestedObserver( property, this ) );
         }

         if ( subject is INotifyCollectionChanged collectionChanged )
         {
            _collectionObservers = new List<ModelObserver>();
            // The observer list is still empty here, so every item already in the collection is
            // reported as NestedModelAdded during construction.
            SynchronizeCollectionObserver();

            collectionChanged.CollectionChanged += OnSubjectCollectionChanged;
         }

         subject.PropertyChanged += OnSubjectChanged;
      }

      public INotifyPropertyChanged Subject { get; }

      public IEnumerable<INotifyPropertyChanged> GetAllNestedModels()
      {
         return GetAllNestedObservers().Select( o => o.Subject ).WhereNotNull();
      }

      private IEnumerable<ModelObserver> GetChildObservers()
      {
         var nested = _nestedObservers.Values.Select( no => no.ModelObserver );
         var collection = _collectionObservers;
         return nested.Concat( collection ?? Enumerable.Empty<ModelObserver>() ).WhereNotNull();
      }

      private IEnumerable<ModelObserver> GetAllNestedObservers()
      {
         foreach ( var childObserver in GetChildObservers() )
         {
            yield return childObserver;
            foreach ( var descendentObserver in childObserver.GetAllNestedObservers() )
            {
               yield return descendentObserver;
            }
         }
      }

      private void OnSubjectCollectionChanged( object? sender, NotifyCollectionChangedEventArgs e )
      {
         switch ( e.Action )
         {
            case NotifyCollectionChangedAction.Add:
            {
               // Items that don't implement INotifyPropertyChanged are ignored and get no
               // observer.
               var newModels = e.NewItems!.OfType<INotifyPropertyChanged>().Select( CreateNestedObserver ).ToList();
               _collectionObservers!.AddRange( newModels );
               NotifyNestedModelsAdded( newModels );
               break;
            }
            case NotifyCollectionChangedAction.Remove:
            {
               foreach ( var removed in e.OldItems! )
               {
                  if ( removed is not INotifyPropertyChanged removedModel ) continue;

                  // Only one observer per removed occurrence is disposed, since the same item can be in
                  // the collection more than once.
                  var observer = _collectionObservers!.FirstOrDefault( o => ReferenceEquals( o.Subject, removed ) );
                  if ( observer != null )
                  {
                     observer.Dispose();
                     _collectionObservers!.Remove( observer );
                  }
                  _callback( removedModel, ModelChangeType.NestedModelRemoved );
               }

               break;
            }
            case NotifyCollectionChangedAction.Replace:
            {
               // Replace is handled as Remove followed by Add, so removal callbacks come before
               // the additions.
               foreach ( var removed in e.OldItems! )
               {
                  if ( removed is not INotifyPropertyChanged removedModel ) continue;

                  var observer = _collectionObservers!.FirstOrDefault( o => ReferenceEquals( o.Subject, removed ) );
                  if ( observer != null )
                  {
                     observer.Dispose();
                     _collectionObservers!.Remove( observer );
                  }
                  _callback( removedModel, ModelChangeType.NestedModelRemoved );
               }

               var newModels = e.NewItems!.OfType<INotifyPropertyChanged>().Select( CreateNestedObserver ).ToList();
               _collectionObservers!.AddRange( newModels );
               NotifyNestedModelsAdded( newModels );
               break;
            }
            case NotifyCollectionChangedAction.Reset:
               // After a reset the item list is unknown, so the observers are rebuilt by comparing
               // them with the collection's current contents.
               SynchronizeCollectionObserver();
               break;
            case NotifyCollectionChangedAction.Move:
               // A move keeps the same items, so no observer changes, but the PropertyChanged
               // callback below still fires.
               break;
            default:
               throw new ArgumentOutOfRangeException();
         }

         // Each handled action ends with one PropertyChanged callback, naming the collection as
         // sender.
         _callback( sender ?? Subject, ModelChangeType.PropertyChanged );
      }

      /// <summary>
      /// Matches old observers to current items by reference and reuses them. Example: observers
      /// exist for A and B, and the collection now holds B and C. B's observer is kept, C gets a
      /// new one and is reported added, and A's is reported removed and disposed. Removals are
      /// reported before additions. A matched observer leaves removedModels, so an item that
      /// appears twice gets two observers.
      /// </summary>
      private void SynchronizeCollectionObserver()
      {
         List<ModelObserver>? removedModels = null;

         if ( _collectionObservers!.Count > 0 )
         {
            removedModels = _collectionObservers.ToList();
            _collectionObservers.Clear();
         }

         List<ModelObserver>? addedModels = null;

         foreach ( var o in (IEnumerable)Subject )
         {
            if ( o is not INotifyPropertyChanged nestedModel ) continue;

            var observer = removedModels?.FirstOrDefault( p => p.Subject == nestedModel );

            if ( observer is null )
            {
               observer = CreateNestedObserver( nestedModel );
               addedModels ??= new List<ModelObserver>();
               addedModels.Add( observer );
            }
            else
            {
               removedModels!.Remove( observer );
            }

            _collectionObservers.Add( observer );
         }

         if ( removedModels != null )
         {
            foreach ( var removed in removedModels )
            {
               _callback( removed.Subject, ModelChangeType.NestedModelRemoved );
               removed.Dispose();
            }
         }

         if ( addedModels != null )
         {
            NotifyNestedModelsAdded( addedModels );
         }
      }

      private void NotifyNestedModelsAdded( List<ModelObserver> added )
      {
         foreach ( var observer in added )
         {
            _callback( observer.Subject, ModelChangeType.NestedModelAdded );
         }
      }

      private ModelObserver CreateNestedObserver( INotifyPropertyChanged nestedModel )
      {
         return new ModelObserver( nestedModel, _callback, this, _filterProperty );
      }

      /// <summary>
      /// Own handlers are detached first, then the children dispose recursively. The values are
      /// copied with ToList before the loop.
      /// </summary>
      public void Dispose()
      {
         Subject.PropertyChanged -= OnSubjectChanged;

         if ( Subject is INotifyCollectionChanged collectionChanged )
         {
            collectionChanged.CollectionChanged -= OnSubjectCollectionChanged;
         }

         foreach ( var observer in _nestedObservers.Values.ToList() )
         {
            observer.Dispose();
         }

         if ( _collectionObservers != null )
         {
            foreach ( var observer in _collectionObservers )
            {
               observer.Dispose();
            }
         }
      }

      private void OnSubjectChanged( object? sender, PropertyChangedEventArgs e )
      {
         // A null property name fails this check. An empty name finds no nested observer, so only
         // the callback runs.
         Check.ArgumentNotNull( e.PropertyName, nameof( e.PropertyName ) );

         if ( _nestedObservers.TryGetValue( e.PropertyName, out var nested ) )
         {
            // Re-reads the property and replaces the nested observer if the value is now a
            // different object.
            nested.Refresh();
         }

         _callback( sender ?? Subject, ModelChangeType.PropertyChanged );
      }

      /// <summary>
      /// Ties one property of the parent's subject to an observer for that property's current
      /// value.
      /// </summary>
      private sealed class NestedObserver : IDisposable
      {
         private readonly ModelObserver _parent;
         private readonly Func<object, object?> _getter;

         public NestedObserver( PropertyInfo property, ModelObserver parent )
         {
            _parent = parent;
            _getter = property.GetGetterFunc();
            // The initial value is observed at once, and a model value is reported as
            // NestedModelAdded.
            Refresh();
         }

         public ModelObserver? ModelObserver { get; private set; }

         public void Refresh()
         {
            var value = _getter( _parent.Subject );
            var observedValue = ModelObserver?.Subject;

            // The same reference, including both being null, means nothing changed.
            if ( ReferenceEquals( value, observedValue ) ) return;

            if ( ModelObserver != null )
            {
               ModelObserver.Dispose();
               ModelObserver = null;

               if ( observedValue != null )
               {
                  _parent._callback( observedValue, ModelChangeType.NestedModelRemoved );
               }
            }

            // A value that doesn't implement INotifyPropertyChanged, or that is already an
            // ancestor, is left unobserved until that property changes again.
            if ( value is INotifyPropertyChanged nestedModel && _parent._parents.Contains( value ) == false )
            {
               ModelObserver = new ModelObserver( nestedModel, _parent._callback, _parent, _parent._filterProperty );
               _parent._callback( nestedModel, ModelChangeType.NestedModelAdded );
            }
         }

         public void Dispose()
         {
            ModelObserver?.Dispose();
            ModelObserver = null;
         }
      }
   }
}
