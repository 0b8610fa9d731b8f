/*
 * Parameters of a toggle-group div; IsReadOnly becomes its readonly attribute.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class ToggleGroup : RazorComponent {
    [Parameter]
    public bool IsReadOnly { get; set; }
  }
}
