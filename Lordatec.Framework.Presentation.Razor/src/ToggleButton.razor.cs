/*
 * A dd-toggle-button whose change event updates IsActive, reports it through IsActiveChanged and
 * raises Activate only when turning on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class ToggleButton : ClickTarget {
    [Parameter]
    public bool IsActive { get; set; }

    [Parameter]
    public EventCallback<bool> IsActiveChanged { get; set; }

    [Parameter]
    public EventCallback Activate { get; set; }

    [Parameter]
    public string? Icon { get; set; }

    protected virtual async Task HandleChange(ChangeEventArgs args) {
      if (args.Value == null) {
        return;
      }

      var active = (bool)args.Value;
      // Returns early when the state already matches, so a repeated value fires no callbacks.
      if (IsActive == active) {
        return;
      }

      IsActive = active;
      await IsActiveChanged.InvokeAsync(active);

      if (active) {
        await Activate.InvokeAsync(true);
      }
    }
  }
}
