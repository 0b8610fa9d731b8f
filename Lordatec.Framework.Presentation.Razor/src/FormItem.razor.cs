/*
 * Renders a dd-form-item element that carries Label as its label attribute and places the child
 * content inside it, together with the id, extra classes and any additional attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

#pragma warning disable 1591

public class FormItem : RazorComponent
{
  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
    __builder.OpenElement(0, "dd-form-item");
    __builder.AddMultipleAttributes(1, AdditionalAttributes);
    __builder.AddAttribute(2, "id", Id);
    __builder.AddAttribute(3, "class", "dd-form-item " + AdditionalClasses);
    __builder.AddAttribute(4, "label", Label);
    __builder.AddContent(5, ChildContent);
    __builder.CloseElement();
  }

  [Parameter]
  public string? Label { get; set; }
}
