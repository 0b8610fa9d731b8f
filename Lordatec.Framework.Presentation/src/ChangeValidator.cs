/*
 * Validates an object against values captured from its ObservableState, optionally adding the
 * errors of registered child objects held by weak references. Each call compares the properties
 * that have errors now with those of the previous call. It marks the ones whose status flipped on
 * the shared ChangeNotifier, so they are announced on its next NotifyChanges. The string indexer
 * returns the message for one property and uses only this object's own errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Common.Validation;

namespace Lordatec.Framework.Presentation;

public sealed class ChangeValidator : IProvideValidationErrors, IValidatable
{
    private readonly ChangeNotifier _changeNotifier;
    private readonly HashSet<WeakReference> _dependencies = new();
    private readonly ObservableState _observableState;
    private readonly ITranslate _translator;
    private readonly object _validatedObject;
    private readonly IValidate _validator;

    /// <summary>
    /// Property name to captured value; null until the first capture, then rebuilt only when the
    /// state reports a change.
    /// </summary>
    private Dictionary<object, object?>? _capturedValidationContext;
    /// <summary>
    /// Re-entry guard: a nested call made while capturing keeps the previous context instead of
    /// capturing again.
    /// </summary>
    private bool _isCapturingValidationContext;

    /// <summary>
    /// we remember our invalid properties so we can mark them as changed when they are no longer invalid....
    /// </summary>
    private List<string>? _lastInvalidProperties = new();

    public ChangeValidator(
        object objectToValidate,
        ObservableState? observableState,
        ChangeNotifier changeNotifier,
        IValidate validator,
        ITranslate translator,
        Type? typeToValidate = null)
    {
        Check.ArgumentNotNull(objectToValidate, nameof(objectToValidate));
        Check.ArgumentNotNull(observableState, nameof(observableState));
        Check.ArgumentNotNull(changeNotifier, nameof(changeNotifier));
        Check.ArgumentNotNull(validator, nameof(validator));
        Check.ArgumentNotNull(translator, nameof(translator));

        _validatedObject = objectToValidate;
        _observableState = observableState!;
        _changeNotifier = changeNotifier;
        _validator = validator;
        _translator = translator;

        // Validation rules are looked up for this type, which defaults to the object's runtime
        // type.
        ValidatedType = typeToValidate ?? objectToValidate.GetType();
    }

    private Type ValidatedType { get; }

    private IEnumerable<IValidatable> Dependencies =>
        _dependencies.Select(weakRef => weakRef.Target).OfType<IValidatable>();

    public IEnumerable<ValidationError> GetValidationErrors()
    {
        return GetValidationErrors(true);
    }

    public IEnumerable<ValidationError> GetValidationErrors(bool recursive)
    {
        var validationErrors = new List<ValidationError>();

        if (!_isCapturingValidationContext)
        {
            _isCapturingValidationContext = true;
            try
            {
                // Recapturing only when the state changed keeps repeated calls, such as one per
                // indexer read, from rebuilding the dictionary.
                if (_capturedValidationContext == null || _observableState.IsChanged)
                {
                    _observableState.Capture();
                    _capturedValidationContext =
                        _observableState.TrackedProperties.ToDictionary(p => (object)p.Name, p => p.OriginalValue);
                }
            }
            finally
            {
                _isCapturingValidationContext = false;
            }
        }

        var errorsForObject = new List<ValidationError>();
        // Null only for a nested first call made during capture; the object then reports no errors
        // of its own.
        if (_capturedValidationContext is not null)
        {
            _validator.ValidateObject(_validatedObject, ValidatedType, _capturedValidationContext, errorsForObject);
        }

        validationErrors.AddRange(errorsForObject);

        // Only this object's errors feed the invalid-property comparison; children's errors are
        // added afterwards.
        NotifyPropertyChanges(validationErrors);

        if (recursive)
        {
            // Children that do not provide errors are skipped; each remaining child is asked
            // through its parameterless overload, which is itself recursive.
            foreach (var provideValidationErrors in Dependencies.OfType<IProvideValidationErrors>())
            {
                validationErrors.AddRange(provideValidationErrors.GetValidationErrors());
            }
        }

        return validationErrors;
    }

    /// <summary>
    /// Recursive, and like every call it updates the invalid-property marks.
    /// </summary>
    public bool IsValid => !GetValidationErrors().Any();

    /// <summary>
    /// WPF
    /// </summary>
    public string? this[string columnName]
    {
        get
        {
            // Non-recursive; takes the first error naming the column and prefers an already
            // translated message, else asks the translator. Returns null when the column has no
            // error.
            var validationError = GetValidationErrors(false).FirstOrDefault(err => err.MemberNames.Contains(columnName));
            if (validationError == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(validationError.TranslatedErrorMessage))
            {
                return validationError.TranslatedErrorMessage;
            }

            return _translator.Translate(validationError);
        }
    }

    public static ChangeValidator ForObject(
        object objectToValidate,
        ChangeNotifier changeNotifier,
        IValidate validator,
        ITranslate translator)
    {
        var state = ObservableState.ForObject(objectToValidate, IsTrackedProperty);

        return new ChangeValidator(objectToValidate, state, changeNotifier, validator, translator);
    }

    public void AddDependency(IValidatable? dependency)
    {
        if (dependency != null)
        {
            _dependencies.Add(new WeakReference(dependency));
        }
    }

    /// <summary>
    /// Items present now must be IValidatable, later items are cast to it and throw if they are
    /// not, and the unstored observer lives on through the collection's event subscription.
    /// </summary>
    public void AddDependencyCollection<T>(ObservableCollection<T>? dependencyCollection) where T : class
    {
        if (dependencyCollection == null)
        {
            return;
        }

        foreach (var dependency in dependencyCollection)
        {
            Check.Argument(dependency is IValidatable,
                "Item in dependencyCollection does not implement {0}",
                nameof(IValidatable));
            _dependencies.Add(new WeakReference(dependency));
        }

        // ReSharper disable once ObjectCreationAsStatement - we need to keep reference
        new CollectionObserver<T>(dependencyCollection,
            d => AddDependency((IValidatable)d),
            d => RemoveDependency((IValidatable)d));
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
            Check.Argument(dependency is IValidatable,
                "Item in dependencyCollection does not implement {0}",
                nameof(IValidatable));
            _dependencies.Add(new WeakReference(dependency));
        }

        // ReSharper disable once ObjectCreationAsStatement - we need to keep reference
        new ReadOnlyObservableCollectionObserver<T>(dependencyCollection,
            d => AddDependency((IValidatable)d),
            d => RemoveDependency((IValidatable)d));
    }

    public void RemoveDependency(IValidatable? dependency)
    {
        if (dependency != null)
        {
            _dependencies.RemoveWhere(weakRef => weakRef.Target == null || weakRef.Target == dependency);
        }
    }

    private static bool IsTrackedProperty(PropertyInfo propertyInfo)
    {
        return !EditModel.IsSpecialProperty(propertyInfo) &&
               !propertyInfo.IsCustomAttributeDefined<IgnoreChangesAttribute>(true);
    }

    /// <summary>
    /// Example: the last call had Name and Age invalid, this one has Age and Email; Email became
    /// invalid and Name became valid, so both are marked, while Age is left alone. Distinct keeps a
    /// property named by several errors once.
    /// </summary>
    private void NotifyPropertyChanges(IEnumerable<ValidationError> validationErrors)
    {
        var invalidProperties = validationErrors.SelectMany(e => e.MemberNames).Distinct().ToList();

        invalidProperties.Where(p => !_lastInvalidProperties!.Contains(p))
            .ForEach(p => _changeNotifier.MarkPropertyAsChanged(p));

        _lastInvalidProperties!.Where(p => !invalidProperties.Contains(p))
            .ForEach(p => _changeNotifier.MarkPropertyAsChanged(p));

        _lastInvalidProperties = invalidProperties;
    }
}
