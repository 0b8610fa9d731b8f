using System.Globalization;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Represents a component for a field.
/// </summary>
public partial class NumberField : InputField<double?>
{
   /// <summary>
   /// Raw text last typed by the user; while it is not empty it is shown instead of the formatted
   /// value, so typing is not reformatted mid-edit.
   /// </summary>
   private string? _currentValueAsString;

   /// <summary>
   /// Gets or sets the interval between displayed increment and decrement values.
   ///
   ///If this property is set to null, the web-browser does try to find the interval.
   /// </summary>
   [Parameter]
   public double? Step { get; set; }

   /// <summary>
   /// Gets or sets the smallest valid value
   /// </summary>
   [Parameter]
   public double? Minimum { get; set; }

   /// <summary>
   /// Gets or sets the largest valid value
   /// </summary>
   [Parameter]
   public double? Maximum { get; set; }

   /// <summary>
   /// Gets or sets the number of decimals used to display the number
   /// </summary>
   [Parameter]
   public ushort? DecimalDigits { get; set; }

   /// <summary>
   /// Gets or sets the unit used to display the number
   /// </summary>
   [Parameter]
   public string? Unit { get; set; }

   /// <summary>
   /// If true the whole text is selected, as soon as the element get the focus
   /// </summary>
   [Parameter]
   public bool AutoSelect { get; set; }

   /// <summary>
   /// Gets or sets the placeholder text that is displayed when the current value of this number field is empty.
   /// </summary>
   [Parameter]
   public string? Placeholder { get; set; }

   /// <summary>
   /// Gets or sets the collection of preset values that can be used as shortcuts for inputting
   /// common or frequently-used values for this numeric field.
   /// </summary>
   [Parameter]
   public IReadOnlyCollection<double>? StepValues { get; set; }

   /// <summary>
   /// Gets or sets the inverse of HasControls.
   /// </summary>
   [Parameter]
   public bool HideButtons { get; set; }

   /// <summary>
   /// Gets or sets a value indicating did not to display input field.
   /// </summary>
   [Parameter]
   public bool DisableInputField { get; set; }

   /// <summary>
   /// Called when the input element value changes.
   /// </summary>
   /// <param name="args">The event args.</param>
   protected virtual void HandleInput(ChangeEventArgs args)
   {
      // Keeps the typed text as it is, e.g. "1." stays "1." rather than becoming "1", while the
      // value is still parsed on every keystroke.
      _currentValueAsString = args.Value as string;
      CurrentValueAsString = _currentValueAsString;
   }

   /// <summary>
   /// Called when the input element value changes.
   /// </summary>
   /// <param name="args">The event args.</param>
   protected virtual void HandleChange(ChangeEventArgs args)
   {
      // A committed change clears the raw text so the display falls back to the formatted value,
      // e.g. 1.5 with two decimals shows "1.50".
      _currentValueAsString = null;
      CurrentValueAsString = args.Value as string;
   }

   /// <inheritdoc />
   protected override string? CurrentValueAsString
   {
      // An empty typed string counts as no raw text, so clearing the field shows the formatted
      // current value.
      get => !string.IsNullOrEmpty(_currentValueAsString) ? _currentValueAsString : FormatValueAsString(CurrentValue);
   }

   /// <inheritdoc />
   protected override string? FormatValueAsString(double? value) => FormatValueAsStringIntern(value, CultureInfo.InvariantCulture);

   private string? FormatValueAsStringIntern(double? value, CultureInfo culture)
   {
      // No value yields null rather than an empty string.
      if (!value.HasValue)
      {
         return null;
      }

      // Without DecimalDigits the value keeps its full precision; with it the value is rounded and
      // padded.
      return !DecimalDigits.HasValue
         ? value.Value.ToString(culture)
         : RoundedValueAsString(value.Value, DecimalDigits.Value, culture);
   }

   /// <summary>
   /// Builds the format from the digit count: 2 gives "0.00", so 3.14159 becomes "3.14" and 3
   /// becomes "3.00"; 0 gives "0" with no separator. Math.Round rounds halves to even.
   /// </summary>
   private static string RoundedValueAsString(double value, int decimalDigits, CultureInfo culture) => Math.Round(value, decimalDigits)
      .ToString((decimalDigits > 0 ? "0." : "0") + new string('0', decimalDigits), culture);

   /// <summary>
   /// Joins the presets with '|' in invariant culture, e.g. 0.5 and 10 become "0.5|10"; an empty
   /// collection gives null, the same as no presets.
   /// </summary>
   private string? StepValuesAsString => StepValues == null || StepValues.Count == 0 ? null : string.Join('|', StepValues.Select(v => BindConverter.FormatValue(v, CultureInfo.InvariantCulture)));
   /// <summary>
   /// The unit is hidden while there is no value, so an empty read-only field shows no unit alone.
   /// </summary>
   private string? UnitIfValueExists => CurrentValue == null ? null : Unit;

   /// <inheritdoc />
   protected override bool TryParseValueFromString(string? value, out double? result, out string? validationErrorMessage)
   {
      // Parses with invariant culture to match the invariant formatting, so a comma is never taken
      // as the decimal separator.
      if (double.TryParse(value, NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result2))
      {
         result = result2;
         validationErrorMessage = null;
         return true;
      }

      // A parse failure gives no message of its own.
      result = null;
      validationErrorMessage = null;
      return false;
   }
}
