/*
 * Renders a dd-radio-group element around radio buttons, always with the "dd-form" class and the
 * "vertical" theme.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class RadioGroup : RazorComponent {
  [Parameter]
  public bool IsEnabled { get; set; } = true;

  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenElement(0, "dd-radio-group");
    builder.AddMultipleAttributes(1, AdditionalAttributes);
    builder.AddAttribute(2, "id", Id);
    builder.AddAttribute(3, "class", "dd-form " + AdditionalClasses);
    // Blazor leaves out a boolean attribute whose value is false, so disabled appears only when
    // IsEnabled is false.
    builder.AddAttribute(4, "disabled", !IsEnabled);
    builder.AddAttribute(5, "theme", "vertical");
    builder.AddContent(6, ChildContent);
    builder.CloseElement();
  }
}
