/*
 * Turns change values from the checkbox into checked and indeterminate state, and raises
 * IsCheckedChanged.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

public partial class Checkbox : FocusTarget
{
   [Parameter]
   public bool IsChecked { get; set; }

   [Parameter]
   public EventCallback<bool> IsCheckedChanged { get; set; }

   [Parameter]
   public bool IsEnabled { get; set; } = true;

   [Parameter]
   public bool IsIndeterminate { get; set; }

   [Parameter]
   public bool IsReadOnly { get; set; }

   private async Task HandleChange(ChangeEventArgs args)
   {
      // "on" maps to true and "off" maps to false. Any other value means indeterminate, which also
      // stores IsChecked as false.
      bool? newIsChecked =
         Equals(args.Value, "on") ? true :
         Equals(args.Value, "off") ? false : null;
      bool hasIsCheckedChanged = (newIsChecked ?? false) != IsChecked;
      IsChecked = newIsChecked ?? false;
      IsIndeterminate = newIsChecked is null;
      // The event fires only when the boolean flips. Going from unchecked to indeterminate raises
      // nothing, but going from checked to indeterminate raises false.
      if(hasIsCheckedChanged)
      {
         await IsCheckedChanged.InvokeAsync(IsChecked);
      }
   }
}
