/*
 * Renders a dd-page-header element that carries the caller's extra attributes, id and classes, and
 * wraps the given child content unchanged.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class PageHeader : RazorComponent {

   protected override void BuildRenderTree(RenderTreeBuilder builder) {
      builder.OpenElement(0, "dd-page-header");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", AdditionalClasses);
      builder.AddContent(4, ChildContent);
      builder.CloseElement();
   }
}
