/*
 * Renders a div with class "dd-scroll-viewer" and any extra classes around the child content,
 * passing through the id and extra attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class ScrollViewer : RazorComponent {
  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenElement(0, "div");
    builder.AddMultipleAttributes(1, AdditionalAttributes);
    builder.AddAttribute(2, "id", Id);
    builder.AddAttribute(3, "class", "dd-scroll-viewer " + AdditionalClasses);
    builder.AddContent(4, ChildContent);
    builder.CloseElement();
  }
}
