/*
 * Renders a dd-form-section element placed by Column and ColumnSpan, both defaulting to 1, with a
 * plain Title as its header attribute and optional richer Header content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

#pragma warning disable 1591

public class FormSection : RazorComponent
{
  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
    __builder.OpenElement(0, "dd-form-section");
    __builder.AddMultipleAttributes(1, AdditionalAttributes);
    __builder.AddAttribute(2, "id", Id);
    __builder.AddAttribute(3, "class", AdditionalClasses);
    __builder.AddAttribute(4, "header", Title);
    __builder.AddAttribute(5, "column", Column);
    __builder.AddAttribute(6, "columnspan", ColumnSpan);
    if (Header != null)
    {
      // The Header fragment goes into the header slot; display: contents keeps the wrapping span
      // from producing a box of its own.
      __builder.OpenElement(7, "span");
      __builder.AddAttribute(8, "slot", "header");
      __builder.AddAttribute(9, "style", "display: contents");
      __builder.AddContent(10, Header);
      __builder.CloseElement();
    }
    __builder.AddContent(11, ChildContent);
    __builder.CloseElement();
  }

  [Parameter]
  public string? Title { get; set; }

  [Parameter]
  public RenderFragment? Header { get; set; }

  [Parameter]
  public int Column { get; set; } = 1;

  [Parameter]
  public int ColumnSpan { get; set; } = 1;
}
