/*
 * Forwards a change event's value as a string to Select.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

public partial class ColorPicker : RazorComponent
{
   [Parameter]
   public EventCallback<string> Select { get; set; }

   protected virtual Task HandleChange(ChangeEventArgs args)
   {
      // A value that is not a string is passed on as null.
      string? value = args.Value as string;
      return Select.InvokeAsync(value);
   }
}
