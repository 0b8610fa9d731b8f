/*
 * Renders a numeric input for a nullable struct value, either as a read-only display or as a
 * dd-integer-field element. The editable element receives the formatted value, limits, step
 * settings and validation state as attributes. Both its input and change events feed the raw
 * string back through CurrentValueAsString. Parsing uses Convert.ChangeType on the underlying
 * type, and any conversion failure yields null with no error message.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// The base is bound to TValue?, so its nullable handling turns empty input into null before
/// TryParseValueFromString is called.
/// </summary>
public abstract class IntegerFieldBase<TValue> : InputField<TValue?>
    where TValue : struct
{
  [Parameter]
  public TValue? Step { get; set; }

  [Parameter]
  public TValue? Minimum { get; set; }

  [Parameter]
  public TValue? Maximum { get; set; }

  [Parameter]
  public string? Unit { get; set; }

  [Parameter]
  public bool? AutoSelect { get; set; }

  [Parameter]
  public string? Placeholder { get; set; }

  [Parameter]
  public IReadOnlyCollection<TValue>? StepValues { get; set; }

  [Parameter]
  public bool HideButtons { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // Read-only mode shows the formatted value and the unit inside ReadOnlyField and attaches no
    // event handlers.
    if (IsReadOnly)
    {
      builder.OpenComponent<ReadOnlyField>(0);
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddComponentParameter(2, "Id", Id);
      builder.AddComponentParameter(3, "Label", Label);
      builder.AddComponentParameter(4, "InputWidth", "var(--dd-number-field-input-width)");
      builder.AddAttribute(5, "ChildContent", (RenderFragment)(contentBuilder =>
      {
        contentBuilder.OpenElement(6, "span");
        contentBuilder.AddContent(7, CurrentValueAsString);
        contentBuilder.AddContent(8, " ");
        // The unit appears only when a value exists, so an empty field shows no lone unit.
        contentBuilder.AddContent(9, UnitIfValueExists);
        contentBuilder.CloseElement();
        contentBuilder.AddMarkupContent(10, "\r\n      ");
        contentBuilder.AddContent(11, ChildContent);
      }));
      builder.CloseComponent();
      return;
    }

    builder.OpenElement(12, "dd-integer-field");
    builder.AddMultipleAttributes(13, AdditionalAttributes);
    // Input and change events share one handler, so the value is parsed on each input event and
    // again on change.
    builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
    builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
    builder.AddAttribute(16, "id", Id);
    builder.AddAttribute(17, "class", "dd-form-item " + AdditionalClasses);
    builder.AddAttribute(18, "label", Label);
    builder.AddAttribute(19, "placeholder", Placeholder);
    builder.AddAttribute(20, "disabled", !IsEnabled);
    builder.AddAttribute(21, "autocomplete", "off");
    builder.AddAttribute(22, "autofocus", AutoFocus);
    // AutoSelect is passed as object, so a null AutoSelect leaves the attribute out.
    builder.AddAttribute(23, "autoselect", (object?)AutoSelect);
    builder.AddAttribute(24, "has-controls", !HideButtons);
    builder.AddAttribute(25, "value", CurrentValueAsString);
    // The limits and step are formatted with invariant culture, so the element always receives a
    // culture-independent form. A null limit or step gives no value.
    builder.AddAttribute(26, "min", BindConverter.FormatValue(Minimum, CultureInfo.InvariantCulture));
    builder.AddAttribute(27, "max", BindConverter.FormatValue(Maximum, CultureInfo.InvariantCulture));
    builder.AddAttribute(28, "step", BindConverter.FormatValue(Step, CultureInfo.InvariantCulture));
    builder.AddAttribute(29, "step-values", StepValuesAsString);
    builder.AddAttribute(30, "unit", Unit);
    builder.AddAttribute(31, "modified", IsModified);
    builder.AddAttribute(32, "invalid", IsInvalid);
    builder.AddAttribute(33, "error", ErrorMessage);
    // Stores the rendered element as FocusElement for the focus handling in FocusTarget.
    builder.AddElementReferenceCapture(34, element => FocusElement = element);
    builder.AddContent(35, ChildContent);
    builder.CloseElement();
  }

  protected virtual void HandleInput(ChangeEventArgs args)
  {
    // A missing or non-string event value becomes null. Because the base type is nullable, that
    // null clears the value.
    CurrentValueAsString = args.Value as string;
  }

  private string? StepValuesAsString
  {
    get
    {
      // Missing or empty StepValues leave the attribute out. Otherwise the values are joined with
      // a pipe, so 1, 5 and 10 become 1|5|10.
      if (StepValues is null || StepValues.Count == 0)
        return null;

      return string.Join('|', StepValues.Select(v => BindConverter.FormatValue(v, CultureInfo.InvariantCulture)));
    }
  }

  private string? UnitIfValueExists => CurrentValue.HasValue ? Unit : null;

  /// <summary>
  /// "12" gives 12 and true. Text such as "abc", "1.5" for int or an out-of-range number makes the
  /// conversion throw, which is caught and returns false with no message, so the base stores no
  /// error text.
  /// </summary>
  protected override bool TryParseValueFromString(string? value, [NotNullWhen(true)] out TValue? result, out string? validationErrorMessage)
  {
    validationErrorMessage = null;
    if (value is null)
    {
      result = null;
      return false;
    }

    try
    {
      // Convert.ChangeType does not handle conversion to nullable types
      // so use the underlying type instead of TValue.
      result = (TValue)Convert.ChangeType(value, typeof(TValue));

      return true;
    }
    catch
    {
      result = null;
      return false;
    }
  }
}
