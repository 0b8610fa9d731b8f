/*
 * Emits a dd-gridlines element whose six boolean attributes switch major, middle and minor lines
 * on each axis, leaving the drawing to the element. It takes no id, class or child content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class Gridlines : ComponentBase

{

   #region Properties

   [Parameter]
   public bool XMajor { get; set; }

   [Parameter]
   public bool XMiddle { get; set; }

   [Parameter]
   public bool XMinor { get; set; }

   [Parameter]
   public bool YMajor { get; set; }

   [Parameter]
   public bool YMiddle { get; set; }

   [Parameter]
   public bool YMinor { get; set; }

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "dd-gridlines");
      // Blazor adds a boolean attribute when it is true and omits it when false, so only the
      // enabled line kinds appear in the markup.
      builder.AddAttribute(1, "x-major", XMajor);
      builder.AddAttribute(2, "x-middle", XMiddle);
      builder.AddAttribute(3, "x-minor", XMinor);
      builder.AddAttribute(4, "y-major", YMajor);
      builder.AddAttribute(5, "y-middle", YMiddle);
      builder.AddAttribute(6, "y-minor", YMinor);
      builder.CloseElement();
   }

   #endregion

}
