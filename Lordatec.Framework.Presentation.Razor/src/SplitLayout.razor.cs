/*
 * Parameters for a dd-split-layout element; IsActive false sets its inactive attribute.
 */
using Microsoft.AspNetCore.Components;

using Lordatec.Framework.Presentation;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class SplitLayout : RazorComponent {
    [Parameter]
    public Orientation Orientation { get;set; }

    [Parameter]
    public bool IsActive { get; set; } = true;
  }
}
