/*
 * Parameters of a dd-tooltip; defaults place it at the bottom, offset 8.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class Tooltip : RazorComponent {
    [Parameter]
    public bool NoWrap { get; set; }

    [Parameter]
    public string Placement { get; set; } = "bottom";

    [Parameter]
    public ushort Offset { get; set; } = 8;
  }
}
