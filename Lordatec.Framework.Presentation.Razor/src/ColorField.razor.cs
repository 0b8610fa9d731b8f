/*
 * An input field bound to ColorRgb. Text is parsed into a color, which also fills an inline
 * background style. A picked color string goes through the field's string value and then raises
 * Select.
 */
using Microsoft.AspNetCore.Components;

using Lordatec.Framework.Extensions;

namespace Lordatec.Framework.Presentation.Razor;

public partial class ColorField : InputField<ColorRgb>
{
   [Parameter] 
   public bool IsColorPickerOpen { get; set; }

   [Parameter] 
   public EventCallback<ColorRgb> Select { get; set; }

   protected virtual void OpenColorPicker()
   {
      IsColorPickerOpen = true;
   }

   protected virtual Task HandleColorSelect(string colorString)
   {
      // The color is set through the string form so it goes through TryParseValueFromString.
      // Select then receives Value as read after that assignment.
      CurrentValueAsString = colorString;
      return Select.InvokeAsync(Value);
   }

   private string BackgroundColor => "background-color: #" + Value.ToHex() + ";";

   protected override bool TryParseValueFromString(string? value, out ColorRgb result,
      out string? validationErrorMessage)
   {
      // Blank or whitespace input becomes black (0, 0, 0). The method returns true without an
      // error message whatever the input.
      result = string.IsNullOrWhiteSpace(value)
         ? new(0d, 0d, 0d)
         : ColorRgb.FromHtml(value);
      validationErrorMessage = null;
      return true;
   }
}
