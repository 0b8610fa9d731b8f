/*
 * Renders a dd-item element with an optional icon and label content. An optional Details fragment
 * is placed in the element's "details" slot, as in the sample markup above.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

// <dd-item icon="plus-circle">
//   <span>Add new user group</span>
//   <span slot="details">Ctrl + R</span>
// </dd-item>

public class Item : RazorComponent
{

   #region Properties

   [Parameter]
   public string? Icon { get; set; }

   [Parameter]
   public RenderFragment? Details { get; set; }

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "dd-item");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", AdditionalClasses);
      builder.AddAttribute(4, "icon", Icon);
      builder.AddContent(5, ChildContent);
      // The wrapper span is rendered only when Details is set, so no empty details slot appears.
      if(Details != null)
      {
         builder.OpenElement(6, "span");
         builder.AddAttribute(7, "slot", "details");
         // display: contents gives the span no box of its own, so the Details content is laid out
         // as if it sat directly in the slot.
         builder.AddAttribute(8, "style", "display: contents");
         builder.AddContent(9, Details);
         builder.CloseElement();
      }
      builder.CloseElement();
   }

   #endregion

}
