/*
 * Renders a dd-icon element that names the icon through Name, plus the shared id, class, extra
 * attributes and child content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class Icon : RazorComponent
{

   #region Properties

   [Parameter]
   [EditorRequired]
   public string Name { get; set; } = null!;

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "dd-icon");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", AdditionalClasses);
      builder.AddAttribute(4, "name", Name);
      builder.AddContent(5, ChildContent);
      builder.CloseElement();
   }

   #endregion

}
