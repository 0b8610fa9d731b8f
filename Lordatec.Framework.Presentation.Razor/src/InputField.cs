/*
 * Abstract base for form inputs bound to a TValue, optionally inside a cascaded EditContext.
 * SetParametersAsync captures the EditContext once and builds the FieldIdentifier, and
 * OnParametersSet then copies a changed Value into CurrentValue. User text goes through
 * CurrentValueAsString, which parses it with TryParseValueFromString, keeps parse errors in a
 * ValidationMessageStore and assigns CurrentValue. Assigning CurrentValue raises ValueChanged and
 * notifies the EditContext. With CustomValidation set, validity, modification and error text come
 * from parameters instead of the EditContext.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Lordatec.Framework.Presentation.Razor;

public abstract class InputField<TValue> : FocusTarget, IDisposable
{
  /// <summary>
  /// Set only when TValue is Nullable&lt;T&gt;. In that case empty input parses to null without an
  /// error.
  /// </summary>
  private Type? _nullableUnderlyingType;

  private ValidationMessageStore? _parsingValidationMessages;
  /// <summary>
  /// Remembers a failed parse so that the next successful parse still sends a validation-state
  /// notification, which clears the error shown.
  /// </summary>
  private bool _previousParsingAttemptFailed;

  private TValue _currentValue;
  /// <summary>
  /// Holds the last Value parameter, not CurrentValue. A re-render that repeats an old Value
  /// therefore does not overwrite a value the user has since entered.
  /// </summary>
  private TValue _lastValueParam;
  private bool _hasSetInitialParameters;

  [CascadingParameter]
  private EditContext? CascadedEditContext { get; set; }

  [Parameter]
  public TValue Value { get; set; }

  protected override void OnParametersSet()
  {
    base.OnParametersSet();

    if (!ValuesAreEqual(Value, _lastValueParam))
    {
      _currentValue = Value;
      _lastValueParam = Value;

      // The first parameter pass only initialises. Later outside changes of Value are reported to
      // the EditContext as field changes.
      if (_hasSetInitialParameters)
        NotifyFieldChanged();
    }

    _hasSetInitialParameters = true;
  }

  [Parameter]
  public EventCallback<TValue> ValueChanged { get; set; }

  [Parameter]
  public Expression<Func<TValue>> ValueExpression { get; set; }

  [Parameter]
  public string Label { get; set; }

  [Parameter]
  public bool IsEnabled { get; set; } = true;

  [Parameter]
  public bool IsReadOnly { get; set; }

  [Parameter]
  public bool CustomValidation { get; set; }

  [Parameter]
  public bool CustomIsValid { get; set; } = true;

  [Parameter]
  public Expression<Func<object>>? ValidateField { get; set; }

  [Parameter]
  public string? CustomErrorMessage { get; set; }

  [Parameter]
  public bool CustomIsModified { get; set; }

  [Parameter]
  public bool ReadOnlyWithBorder { get; set; }

  protected EditContext? EditContext { get; set; }
  protected FieldIdentifier? FieldIdentifier { get; set; }

  public TValue CurrentValue
  {
    get => _currentValue;
    protected set
    {
      // When the value is unchanged, this returns early, so ValueChanged, the field notification
      // and OnValueChanged are all skipped.
      if (ValuesAreEqual(value, _currentValue))
        return;

      var oldValue = _currentValue;
      _currentValue = value;

      // ValueChanged is started without being awaited. The field notification and the
      // OnValueChanged hook, which gets the old and new values, run right after it.
      ValueChanged.InvokeAsync(_currentValue);

      NotifyFieldChanged();

      OnValueChanged(oldValue, _currentValue);
    }
  }

  protected static bool ValuesAreEqual(TValue? value1, TValue? value2)
  {
    return EqualityComparer<TValue>.Default.Equals(value1, value2);
  }
  
  protected virtual string? CurrentValueAsString
  {
    get => FormatValueAsString(CurrentValue);
    set
    {
      // Messages from the previous parse are removed before each new attempt.
      _parsingValidationMessages?.Clear();

      bool parsingFailed;
      // For a nullable TValue, null or empty text sets the value to null and counts as a
      // successful parse.
      if (_nullableUnderlyingType != null && string.IsNullOrEmpty(value))
      {
        parsingFailed = false;
        CurrentValue = default!;
      }
      else if (TryParseValueFromString(value, out var parsedValue, out var validationErrorMessage))
      {
        parsingFailed = false;
        CurrentValue = parsedValue!;
      }
      else
      {
        parsingFailed = true;

        // A parse error message is stored only when an EditContext exists and the parser supplied
        // a message. The store is created on first use.
        if (EditContext != null && validationErrorMessage != null)
        {
          _parsingValidationMessages ??= new ValidationMessageStore(EditContext);
          _parsingValidationMessages.Add(FieldIdentifier!.Value, validationErrorMessage);
        }

        // A failed parse leaves CurrentValue unchanged but still reports the field as changed.
        NotifyFieldChanged();
      }

      // Notifies on each failure and once more on the first success after a failure. For example,
      // fail, fail, succeed sends three notifications, while succeed, succeed sends none.
      if (parsingFailed || _previousParsingAttemptFailed)
      {
        NotifyValidationStateChanged();
        _previousParsingAttemptFailed = parsingFailed;
      }
    }
  }

  public bool IsInvalid
  {
    get
    {
      // In custom mode the field is invalid when CustomIsValid is false or a custom error message
      // is present.
      if (CustomValidation)
        return !CustomIsValid || !string.IsNullOrEmpty(CustomErrorMessage);

      // Otherwise the field is invalid only when the EditContext holds at least one message for
      // it. Without an EditContext or a model the result is false.
      return FieldIdentifierIsValid && EditContext?.GetValidationMessages(FieldIdentifier!.Value).Any() == true;
    }
  }

  public bool IsModified
  {
    get
    {
      if (CustomValidation)
        return CustomIsModified;

      return FieldIdentifierIsValid && EditContext?.IsModified(FieldIdentifier!.Value) == true;
    }
  }

  public string? ErrorMessage
  {
    get
    {
      if (CustomValidation)
        return CustomErrorMessage;

      // Returns the first EditContext message for the field, or null when there is none or no
      // usable field.
      return FieldIdentifierIsValid ? EditContext?.GetValidationMessages(FieldIdentifier!.Value).FirstOrDefault() : null;
    }
  }

  /// <summary>
  /// The identifier counts only when it exists and names a model object. Every EditContext lookup
  /// and notification here depends on this check.
  /// </summary>
  private bool FieldIdentifierIsValid => FieldIdentifier?.Model != null;

  protected void NotifyFieldChanged()
  {
    if (!CustomValidation && FieldIdentifierIsValid)
      EditContext?.NotifyFieldChanged(FieldIdentifier!.Value);
  }

  private void NotifyValidationStateChanged()
  {
    if (!CustomValidation && FieldIdentifierIsValid)
      EditContext?.NotifyValidationStateChanged();
  }

  void IDisposable.Dispose()
  {
    // Removes the handler that SetParametersAsync added.
    if (EditContext is not null)
      EditContext.OnValidationStateChanged -= OnValidationStateChanged;
  }

  protected abstract bool TryParseValueFromString(string? value, out TValue? result, out string? validationErrorMessage);

  protected virtual void OnValueChanged(TValue? oldValue, TValue? newValue)
  {
  }

  protected virtual string? FormatValueAsString(TValue? value)
  {
    // Null formats as null. Any other value uses its ToString.
    return value?.ToString();
  }

  /// <summary>
  /// Assigns the parameters here and passes an empty ParameterView to the base, so properties are
  /// not set a second time while the base still runs its own processing.
  /// </summary>
  public override Task SetParametersAsync(ParameterView parameters)
  {
    parameters.SetParameterProperties(this);

    // The cascaded EditContext is captured on the first call only. Any later call with a different
    // cascaded context throws.
    if (EditContext == null)
    {
      EditContext = CascadedEditContext;
      _nullableUnderlyingType = Nullable.GetUnderlyingType(typeof(TValue));

      if (EditContext != null)
        EditContext.OnValidationStateChanged += OnValidationStateChanged;
    }
    else if (CascadedEditContext != EditContext)
    {
      throw new InvalidOperationException($"{GetType()} does not support changing the {nameof(EditContext)} dynamically.");
    }

    if (EditContext is not null)
    {
      // ValidateField takes precedence over ValueExpression in choosing which field the validation
      // messages belong to. The identifier is rebuilt on each parameter set, and only when an
      // EditContext exists.
      if (ValidateField is not null)
        FieldIdentifier = Microsoft.AspNetCore.Components.Forms.FieldIdentifier.Create(ValidateField);
      else if (ValueExpression is not null)
        FieldIdentifier = Microsoft.AspNetCore.Components.Forms.FieldIdentifier.Create(ValueExpression);
    }

    return base.SetParametersAsync(ParameterView.Empty);
  }

  /// <summary>
  /// Any validation change in the form re-renders this field so that its invalid and error output
  /// refreshes.
  /// </summary>
  private void OnValidationStateChanged(object? sender, ValidationStateChangedEventArgs args)
  {
    StateHasChanged();
  }
}
