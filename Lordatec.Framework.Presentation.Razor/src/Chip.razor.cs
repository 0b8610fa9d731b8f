/*
 * A clickable chip with an optional close button. A change event whose value equals "close" raises
 * Close, and any other value is ignored.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.Framework.Presentation.Razor;

public partial class Chip : ClickTarget
{
   [Parameter]
   public EventCallback Close { get; set; }

   [Parameter]
   public string? CloseButtonTooltip { get; set; }

   [Parameter]
   public bool HideCloseButton { get; set; }

   protected virtual async Task HandleChange(ChangeEventArgs args)
   {
      if(Equals(args.Value, "close"))
      {
         await Close.InvokeAsync(true);
      }
   }
}
