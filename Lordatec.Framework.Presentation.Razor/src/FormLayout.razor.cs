/*
 * Renders a dd-form-layout element whose attributes configure the column layout of its child
 * content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
  public class FormLayout : RazorComponent
  {
    [Parameter]
    public ushort? Columns { get; set; }

    [Parameter]
    public ushort? AlignedInputsPerColumn { get; set; }

    [Parameter]
    public bool AutoColumns { get; set; }

    [Parameter]
    public bool AlignSections { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      __builder.OpenElement(0, "dd-form-layout");
      __builder.AddMultipleAttributes(1, AdditionalAttributes);
      __builder.AddAttribute(2, "id", Id);
      __builder.AddAttribute(3, "class", AdditionalClasses);
      // Blazor leaves null counts and false flags out of the markup. AlignSections is inverted, so
      // only turning it off emits no-section-alignment, and AutoColumns appears only when true.
      __builder.AddAttribute(4, "columns", Columns);
      __builder.AddAttribute(5, "inputs-per-column", AlignedInputsPerColumn);
      __builder.AddAttribute(6, "no-section-alignment", !AlignSections);
      __builder.AddAttribute(7, "auto-columns", AutoColumns);
      __builder.AddContent(8, ChildContent);
      __builder.CloseElement();
    }
  }
}
