/*
 * Renders a dd-icon-button element that passes clicks to ClickTarget's HandleClick. It takes its
 * enabled and autofocus state from ClickTarget and stores the rendered element in FocusElement for
 * later focusing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.Framework.Presentation.Razor;

public class IconButton : ClickTarget
{

   #region Properties

   [Parameter]
   public string? Icon { get; set; }

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "dd-icon-button");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
      // Stops the click from bubbling to ancestor onclick handlers, so a button inside a clickable
      // container triggers only itself.
      builder.AddEventStopPropagationAttribute(3, "onclick", true);
      builder.AddAttribute(4, "id", Id);
      builder.AddAttribute(5, "class", AdditionalClasses);
      builder.AddAttribute(6, "icon", this.Icon);
      // The attribute is the inverse of IsEnabled and is omitted when the button is enabled.
      builder.AddAttribute(7, "disabled", !IsEnabled);
      builder.AddAttribute(8, "autofocus", AutoFocus);
      // Reassigned on each render, so FocusElement refers to the current element.
      builder.AddElementReferenceCapture(9, element => FocusElement = element);
      builder.AddContent(10, ChildContent);
      builder.CloseElement();
   }

   #endregion

}
