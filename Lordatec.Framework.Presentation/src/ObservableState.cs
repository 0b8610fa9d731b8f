/*
 * Holds one TrackedProperty per property name for a single object. Callers can snapshot values
 * with Capture, test for differences with IsChanged, and roll writable properties back with
 * ResetToOriginal. Which properties are observable is worked out once per Type by reflection:
 * readable properties with a public getter and no index parameters, plus explicitly implemented
 * interface properties. The result is cached in a static dictionary under a lock. ModelObserver
 * uses the same list.
 */
using System.Reflection;
using Lordatec.Framework.Common;

namespace Lordatec.Framework.Presentation
{
   public sealed class ObservableState
   {
      /// <summary>
      /// Static and shared across threads, so it is only read or filled inside the lock in
      /// ObservablePropertiesFor.
      /// </summary>
      private static readonly Dictionary<Type, List<PropertyInfo>> ObservablePropertiesCache = new();
      private readonly Dictionary<string, TrackedProperty> _trackedProperties = new();

      public ObservableState( IEnumerable<TrackedProperty> trackedProperties )
      {
         foreach ( var trackedProperty in trackedProperties )
         {
            // For a duplicate name only the first entry is kept; later ones are dropped.
            _trackedProperties.TryAdd( trackedProperty.Name, trackedProperty );
         }
      }

      public static ObservableState ForObject( object toObserve, Func<PropertyInfo, bool>? filterProperties = null )
      {
         Check.ArgumentNotNull( toObserve, nameof( toObserve ) );

         var observableProperties = ObservablePropertiesFor( toObserve.GetType() );
         // Unlike ModelObserver's filter, true here means keep the property.
         if ( filterProperties != null ) observableProperties = observableProperties.Where( filterProperties );

         return new ObservableState( observableProperties.Select( pi => TrackedProperty.Create( toObserve, pi ) ) );
      }

      public static IEnumerable<PropertyInfo> ObservablePropertiesFor( Type objectType )
      {
         lock ( ObservablePropertiesCache )
         {
            return ObservablePropertiesCache.GetOrAdd( objectType, ObservablePropertiesForIntern );
         }
      }

      private static List<PropertyInfo> ObservablePropertiesForIntern( Type objectType )
      {
         var properties = objectType.GetProperties().Where( IsObservableProperty );

         // Explicit implementations are non-public instance properties whose names are qualified
         // with the interface. They are collected from the type and all its base types.
         var explicitProperties = new[] { objectType }.Concat( objectType.GetBaseTypes() )
                                                      .SelectMany( t => t.GetProperties( BindingFlags.Instance | BindingFlags.NonPublic ) )
                                                      .Where( pi => pi.IsExplicitInterfaceImplementation() ).ToList();

         // An interface property is kept only when some explicit implementation is named after it.
         // For example, property Bar of interface IFoo in namespace N must match "N.IFoo.Bar".
         var explicitInterfaceProperties = objectType.GetInterfaceProperties()
                                                     .Where( p => IsObservableProperty( p ) && p.DeclaringType != null &&
                                                                  explicitProperties.Any( epi => epi.Name ==
                                                                     p.DeclaringType.FullName + "." + p.Name ) );
         properties = properties.Concat( explicitInterfaceProperties );

         return properties.ToList();
      }

      public void Capture()
      {
         _trackedProperties.Values.ForEach( tp => tp.Capture() );
      }

      public IEnumerable<TrackedProperty> TrackedProperties => _trackedProperties.Values;

      public TrackedProperty? this[string propertyName]
      {
         get
         {
            _trackedProperties.TryGetValue( propertyName, out var trackedProperty );
            return trackedProperty;
         }
      }

      public bool IsChanged
      {
         get { return _trackedProperties.Values.Any( p => p.HasChanged() ); }
      }

      public void ResetToOriginal()
      {
         // Current values are snapshotted before the reset so they can be put back if the reset
         // does not complete.
         var currentValues = _trackedProperties.Values.Where( tp => tp.IsWritable ).ToDictionary( tp => tp, tp => tp.CurrentValue );
         var discarded = false;

         try
         {
            // restore changed properties to their original values:
            foreach ( var property in _trackedProperties.Values.Where( p => p.IsWritable ) )
            {
               property.ResetToOriginalValue();
            }

            // check whether model still reports changes (incomplete model):
            discarded = _trackedProperties.Values.All( tp => tp.HasChanged() == false );
            Check.State( discarded,
               "Failed to discard changes! Check if any of the tracked properties depends on private fields of the model. Consider to discard changes by creating a new model instance." );
         }
         finally
         {
            // Runs in finally, so the snapshot is also restored when ResetToOriginalValue throws.
            // The exception then propagates.
            if ( !discarded )
            {
               currentValues.ForEach( kvp => kvp.Key.CurrentValue = kvp.Value );
            }
         }
      }

      private static bool IsObservableProperty( PropertyInfo p )
      {
         // Requires a public getter with no parameters, which leaves out indexers.
         return p.CanRead && p.GetGetMethod( nonPublic: false ) != null && p.GetGetMethod()?.GetParameters().Any() == false;
      }
   }
}
