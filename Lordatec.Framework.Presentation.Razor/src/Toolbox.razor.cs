/*
 * Wraps an Expander with Caption as its header; HandleOpenChanged stores the new open state in
 * IsExpanded before reporting it, keeping the two-way binding in step.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class Toolbox : RazorComponent {
    [Parameter]
    [EditorRequired]
    public RenderFragment Caption { get; set; } = default!;

    [Parameter]
    public bool IsExpanded { get; set; }

    [Parameter]
    public EventCallback<bool> IsExpandedChanged { get; set; }

    private Task HandleOpenChanged(bool isOpen) {
      IsExpanded = isOpen;

      return IsExpandedChanged.InvokeAsync(isOpen);
    }
  }
}
