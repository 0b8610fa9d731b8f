/*
 * Stacks two layers inside a relatively positioned div. A full-size content layer holds
 * ChildContent, and a later overlay layer holds Top.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class LayeredLayout : RazorComponent
{

   #region Properties

   [Parameter]
   public RenderFragment? Top { get; set; }

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "div");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", "dd-layered-layout " + AdditionalClasses);
      // The relative position makes this div the reference box for any absolutely positioned
      // descendants, with AdditionalStyles able to extend it.
      builder.AddAttribute(4, "style", "position: relative; " + AdditionalStyles);

      builder.OpenElement(5, "div");
      builder.AddAttribute(6, "class", "dd-layered-layout-content");
      builder.AddAttribute(7, "style", "height: 100%; width: 100%;");
      builder.AddContent(8, ChildContent);
      builder.CloseElement();

      // A literal whitespace text node between the two layers.
      builder.AddMarkupContent(9, "\r\n   ");

      // Rendered even when Top is null, leaving an empty overlay div that comes after the content
      // in document order.
      builder.OpenElement(10, "div");
      builder.AddAttribute(11, "class", "dd-layered-layout-top dd-overlay");
      builder.AddContent(12, Top);
      builder.CloseElement();

      builder.CloseElement();
   }

   #endregion

}
