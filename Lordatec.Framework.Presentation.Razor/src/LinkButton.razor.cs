/*
 * Renders a dd-link-button element that passes clicks to ClickTarget's HandleClick. It carries
 * disabled, autofocus and hide-icon flags and stores the rendered element in FocusElement.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.Framework.Presentation.Razor;

public class LinkButton : ClickTarget
{

   #region Properties

   [Parameter]
   public bool HideIcon { get; set; }

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "dd-link-button");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
      // Stops the click from reaching ancestor onclick handlers.
      builder.AddEventStopPropagationAttribute(3, "onclick", true);
      builder.AddAttribute(4, "id", Id);
      builder.AddAttribute(5, "class", AdditionalClasses);
      // The inverse of IsEnabled, omitted when the button is enabled.
      builder.AddAttribute(6, "disabled", !IsEnabled);
      builder.AddAttribute(7, "autofocus", AutoFocus);
      // The attribute is left off when HideIcon is false.
      builder.AddAttribute(8, "hide-icon", HideIcon);
      builder.AddElementReferenceCapture(9, element => FocusElement = element);
      builder.AddContent(10, ChildContent);
      builder.CloseElement();
   }

   #endregion

}
