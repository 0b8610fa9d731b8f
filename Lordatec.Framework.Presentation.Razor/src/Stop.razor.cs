/*
 * Parameters of a dd-stop element, rendered as its at and color attributes.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class Stop : ComponentBase {
    [Parameter]
    public string At { get; set; } = "0%";

    [Parameter]
    public string Color { get; set; } = "black";
  }
}
