/*
 * A dd-tab element that raises Select when its change event reports true; any other reported value
 * is ignored.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class Tab : ClickTarget {
    [Parameter]
    public EventCallback Select { get; set; }

    protected virtual async Task HandleChange(ChangeEventArgs args) {
      if (object.Equals(args.Value, true)) {
        await Select.InvokeAsync(true);
      }
    }
  }
}
