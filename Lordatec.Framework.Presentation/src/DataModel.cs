/*
 * Base for models that raise PropertyChanged, with two helpers that are built on first use and
 * then cached: a string translator for the concrete runtime type, and a ChangeNotifier built from
 * an ObservableState of the object's observable properties. Subclasses call StartChangeTracking to
 * capture current values, register dependencies through the SubscribeChanged and
 * SubscribeCollectionChanged overloads, and call NotifyChanges. All of these pass straight to the
 * notifier, which was handed a callback that raises PropertyChanged with this model as sender.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation.ReadOnlyCollections;

namespace Lordatec.Framework.Presentation
{
   public abstract class DataModel : INotifyPropertyChanged
   {
      private ChangeNotifier? _changeNotifier;

      private ITranslateString? _nls;
      /// <summary>
      /// Built on first access by closing TranslatorGenerator.MakeNls over GetType(). A subclass
      /// therefore gets the translator for its own runtime type, not for DataModel.
      /// </summary>
      protected ITranslateString Nls
      {
         get
         {
            if ( _nls is not null ) return _nls;

            var domainModelType = GetType();

            var makeNlsMethod = TranslatorGenerator.MakeNlsMethod.MakeGenericMethod( domainModelType );
            _nls = (ITranslateString)makeNlsMethod.Invoke( null, [] )!;

            return _nls;
         }
      }

      public event PropertyChangedEventHandler? PropertyChanged;

      /// <summary>
      /// Reading ChangeNotifier here creates the notifier and its state if they don't exist yet, so
      /// the capture always has something to act on.
      /// </summary>
      protected void StartChangeTracking()
      {
         ChangeNotifier.State.Capture();
      }

      /// <summary>
      /// CreateNotifierState runs before CreateChangeNotifier because the notifier is built from
      /// that state. Both are virtual, so a subclass can narrow the observed properties or supply
      /// another notifier. The state is built at first access, not in the constructor.
      /// </summary>
      protected ChangeNotifier ChangeNotifier
      {
         get
         {
            if ( _changeNotifier is not null ) return _changeNotifier;

            var notifierState = CreateNotifierState();
            _changeNotifier = CreateChangeNotifier( notifierState );
            return _changeNotifier;
         }
      }

      protected virtual ChangeNotifier CreateChangeNotifier( ObservableState state )
      {
         return new ChangeNotifier( state, propertyName => NotifyChanged( this, propertyName ) );
      }

      protected virtual ObservableState CreateNotifierState() => ObservableState.ForObject( this );

      protected void NotifyChanges()
      {
         ChangeNotifier.NotifyChanges();
      }

      protected void SubscribeChanged( INotifyPropertyChanged dependency )
      {
         ChangeNotifier.SubscribeChanged( dependency );
      }

      protected void SubscribeChanged( INotifyPropertyChanged dependency, Action changedHandler )
      {
         ChangeNotifier.SubscribeChanged( dependency, changedHandler );
      }

      protected void SubscribeChanged<TModel>( TModel dependency, Expression<Func<TModel, object>> propertyExpression, Action changedHandler )
         where TModel : class, INotifyPropertyChanged
      {
         ChangeNotifier.SubscribeChanged( dependency, propertyExpression, changedHandler );
      }

      protected void SubscribeCollectionChanged<T>( ObservableCollection<T> dependencyCollection ) where T : class, INotifyPropertyChanged
      {
         ChangeNotifier.SubscribeCollectionChanged( dependencyCollection );
      }

      protected void SubscribeCollectionChanged<T>( IReadOnlyObservableCollection<T> dependencyCollection ) where T : INotifyPropertyChanged
      {
         ChangeNotifier.SubscribeCollectionChanged( dependencyCollection );
      }

      protected void SubscribeCollectionChanged<T>( IReadOnlyObservableCollection<T> dependencyCollection, Action changedHandler )
         where T : class, INotifyPropertyChanged
      {
         ChangeNotifier.SubscribeCollectionChanged( dependencyCollection, changedHandler );
      }

      protected virtual void UnsubscribeChanged( INotifyPropertyChanged dependency )
      {
         ChangeNotifier.UnsubscribeChanged( dependency );
      }

      /// <summary>
      /// Task.Yield returns to the caller at once, so the event is raised only after the current
      /// call has finished. Because the method is async void, an exception from a handler after the
      /// yield does not reach the caller.
      /// </summary>
      protected async void NotifyChangedLater( string member )
      {
         await Task.Yield();
         NotifyChanged( this, member );
      }

      /// <summary>
      /// An empty property name in PropertyChangedEventArgs is the usual signal that every property
      /// may have changed.
      /// </summary>
      protected void NotifyChanged()
      {
         NotifyChanged( this, String.Empty );
      }

      /// <summary>
      /// The sender is a parameter so the notifier callback and other overloads can choose which
      /// object the event names.
      /// </summary>
      protected void NotifyChanged( object? sender, string propertyName )
      {
         PropertyChanged?.Invoke( sender, new PropertyChangedEventArgs( propertyName ) );
      }

      /// <summary>
      /// Lets the generic Tr&lt;TContext&gt; be reached with a type that is only known at run time,
      /// through MakeGenericMethod.
      /// </summary>
      private static class TranslatorGenerator
      {
         /// <summary>
         /// The reflection lookup runs once and is shared by all models.
         /// </summary>
         public static readonly MethodInfo MakeNlsMethod =
            typeof( TranslatorGenerator ).GetMethod(nameof( MakeNls ) )!;

         public static ITranslateString MakeNls<TContext>()
         {
            return Tr<TContext>.Nls;
         }
      }
   }
}
