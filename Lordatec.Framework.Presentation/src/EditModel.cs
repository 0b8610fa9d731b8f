/*
 * Adds change tracking and validation to DataModel. Beside the notifier it lazily creates a
 * ChangeTracker and a ChangeValidator, and each dependency subscription registers the dependency
 * with all three. IsChanged comes from the tracker and IsValid from the validator. GetChanges,
 * CommitChanges and DiscardChanges go to EditModelExtension, which can reach the three helpers
 * through IEditModelImpl. Errors reach data binding through IDataErrorInfo and IValidatableObject.
 * The static Validator must be assigned before any instance is constructed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Presentation.DataModels;
using Lordatec.Framework.Presentation.ReadOnlyCollections;

namespace Lordatec.Framework.Presentation
{
   public abstract class EditModel : DataModel, IProvideChanges, ITrackChanges, IProvideValidationErrors, IValidatable,
                                     IValidatableObject, IDataErrorInfo, IEditModelImpl
   {
      /// <summary>
      /// Holds the paths of IsChanged, IsValid and Error. IsSpecialProperty compares only the
      /// PropertyInfo's Name, so a property of that name on any type matches.
      /// </summary>
      private static readonly string[] SpecialProperties =
      [
         Property<ITrackChanges>.Path( m => m.IsChanged ),
         Property<IValidatable>.Path( m => m.IsValid ),
         Property<IDataErrorInfo>.Path( m => m.Error )
      ];

      private ChangeTracker? _changeTracker;
      private ChangeValidator? _changeValidator;

      /// <summary>
      /// Shared by every edit model. The constructor fails its state check while this is null.
      /// </summary>
      public static IValidate? Validator { protected get; set; }

      protected EditModel() : base()
      {
         Check.State( Validator is not null, "Validation service was not initialized" );
      }

      /// <summary>
      /// This hides the base method rather than overriding it. A call made through a DataModel
      /// reference runs only the base version, which captures the notifier state but not the
      /// tracker state.
      /// </summary>
      protected new void StartChangeTracking()
      {
         ChangeTracker.State.Capture();
         ChangeNotifier.State.Capture();
      }

      protected virtual ChangeTracker CreateChangeTracker()
      {
         return ChangeTracker.ForObject( this );
      }

      protected virtual ChangeValidator CreateChangeValidator()
      {
         // Building the validator also forces creation of the notifier and of the translator,
         // since both are passed in.
         return ChangeValidator.ForObject( this, ChangeNotifier, Validator ?? throw new InvalidOperationException( "Validator not configured!" ), Nls );
      }

      /// <summary>
      /// The as casts give null for a dependency that does not implement the interface. This
      /// overload hides the base one, so a call through a DataModel reference skips the tracker and
      /// validator.
      /// </summary>
      protected void SubscribeChanged( INotifyPropertyChanged dependency )
      {
         ChangeTracker.AddDependency( dependency as IProvideChanges );
         ChangeValidator.AddDependency( dependency as IValidatable );
         ChangeNotifier.SubscribeChanged( dependency );
      }

      protected void SubscribeCollectionChanged<T>( ObservableCollection<T> dependencyCollection ) where T : class, INotifyPropertyChanged
      {
         ChangeTracker.AddDependencyCollection( dependencyCollection );
         ChangeValidator.AddDependencyCollection( dependencyCollection );
         ChangeNotifier.SubscribeCollectionChanged( dependencyCollection );
      }

      protected void SubscribeCollectionChanged<T>( IReadOnlyObservableCollection<T> dependencyCollection ) where T : class, INotifyPropertyChanged
      {
         ChangeTracker.AddDependencyCollection( dependencyCollection );
         ChangeValidator.AddDependencyCollection( dependencyCollection );
         ChangeNotifier.SubscribeCollectionChanged( dependencyCollection );
      }

      /// <summary>
      /// Sealed override, so even a call made through DataModel removes the dependency from the
      /// tracker and validator. This happens after the notifier unsubscribes.
      /// </summary>
      protected sealed override void UnsubscribeChanged( INotifyPropertyChanged dependency )
      {
         base.UnsubscribeChanged( dependency );
         ChangeTracker.RemoveDependency( dependency as IProvideChanges );
         ChangeValidator.RemoveDependency( dependency as IValidatable );
      }

      #region Implementation of ITrackChanges

      public virtual bool IsChanged
      {
         get { return ChangeTracker.IsChanged; }
      }

      public virtual PropertyChange[] GetChanges()
      {
         return EditModelExtension.GetChanges( this );
      }

      public virtual void CommitChanges()
      {
         EditModelExtension.CommitChanges( this );
      }

      public virtual void DiscardChanges()
      {
         EditModelExtension.DiscardChanges( this );
      }

      #endregion

      #region Implementation of IValidatable

      public virtual bool IsValid
      {
         get { return ChangeValidator.IsValid; }
      }

      #endregion

      #region Implementation of IProvideValidationErrors

      /// <summary>
      /// recursive: true also gathers errors from nested dependencies through the extension method.
      /// </summary>
      public IEnumerable<ValidationError> GetValidationErrors()
      {
         return this.GetValidationErrors( recursive: true );
      }

      #endregion

      #region Implementation of IDataErrorInfo

      /// <summary>
      /// A null message becomes an empty string, which IDataErrorInfo treats as no error.
      /// </summary>
      string IDataErrorInfo.Error
      {
         get { return this.GetErrorMessage( Nls ) ?? String.Empty; }
      }

      /// <summary>
      /// The per-column message comes from the validator's indexer; null becomes an empty string in
      /// the same way.
      /// </summary>
      string IDataErrorInfo.this[string columnName]
      {
         get { return ChangeValidator[ columnName ] ?? String.Empty; }
      }

      #endregion

      #region Implementation of IEditModelImpl

      ChangeNotifier IEditModelImpl.GetChangeNotifier() => ChangeNotifier;
      void IEditModelImpl.NotifyChanged( string propertyName ) => NotifyChanged( this, propertyName );

      /// <summary>
      /// Created on first access and cached. CreateChangeTracker is virtual, so a subclass decides
      /// what is tracked.
      /// </summary>
      protected ChangeTracker ChangeTracker => _changeTracker ?? (_changeTracker = CreateChangeTracker());
      ChangeTracker IEditModelImpl.GetChangeTracker() => ChangeTracker;

      protected ChangeValidator ChangeValidator => _changeValidator ?? (_changeValidator = CreateChangeValidator());
      ChangeValidator IEditModelImpl.GetChangeValidator() => ChangeValidator;

      public static bool IsSpecialProperty( PropertyInfo propertyInfo )
      {
         return SpecialProperties.Contains( propertyInfo.Name );
      }

      /// <summary>
      /// Gives DataAnnotations validation the same results the model reports itself, translated
      /// with Nls.
      /// </summary>
      IEnumerable<ValidationResult> IValidatableObject.Validate( ValidationContext validationContext )
      {
         return this.GetValidationResults( Nls );
      }

      #endregion
   }
}
