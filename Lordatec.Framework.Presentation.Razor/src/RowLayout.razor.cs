/*
 * Renders a div that lays out its children in a row through the "dd-row-layout
 * dd-flow-direction-row" classes, plus any extra classes, id and attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class RowLayout : RazorComponent {
  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenElement(0, "div");
    builder.AddMultipleAttributes(1, AdditionalAttributes);
    builder.AddAttribute(2, "id", Id);
    builder.AddAttribute(3, "class", "dd-row-layout dd-flow-direction-row " + AdditionalClasses);
    builder.AddContent(4, ChildContent);
    builder.CloseElement();
  }
}
