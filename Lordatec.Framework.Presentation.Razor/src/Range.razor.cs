/*
 * Renders an empty dd-range element whose from, to and color attributes come straight from the
 * parameters, by default 0% to 0% in black. It derives from ComponentBase, so it takes no id,
 * classes or extra attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class Range : ComponentBase {
  [Parameter]
  public string From { get; set; } = "0%";
  [Parameter]
  public string To { get; set; } = "0%";
  [Parameter]
  public string Color { get; set; } = "black";

  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenElement(0, "dd-range");
    builder.AddAttribute(1, "from", From);
    builder.AddAttribute(2, "to", To);
    builder.AddAttribute(3, "color", Color);
    builder.CloseElement();
  }
}
