/*
 * Exposes a card's header, close-button settings and a close callback. A change event whose value
 * equals "closeRequest" raises CloseRequest, and any other value is ignored.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public partial class Card : RazorComponent
{
   [Parameter]
   public RenderFragment? Header { get; set; }

   [Parameter]
   public EventCallback CloseRequest { get; set; }

   [Parameter]
   public string? CloseButtonTooltip { get; set; }

   [Parameter]
   public bool HideCloseButton { get; set; }

   [Parameter]
   public bool IsCloseButtonEnabled { get; set; } = true;

   protected virtual async Task HandleChange(ChangeEventArgs args)
   {
      // The value is compared by object equality, so only a value equal to the string
      // "closeRequest" triggers the callback.
      if(Equals(args.Value, "closeRequest"))
      {
         await CloseRequest.InvokeAsync(true);
      }
   }
}
