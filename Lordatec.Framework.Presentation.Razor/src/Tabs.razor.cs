using Microsoft.AspNetCore.Components;

using Lordatec.Framework.Presentation;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class Tabs : RazorComponent {
    [Parameter]
    public int SelectedIndex { get; set; }

    [Parameter]
    public EventCallback<int> SelectedIndexChanged { get; set; }

    [Parameter]
    public Orientation Orientation { get; set; } = Orientation.Vertical;

    /// <summary>
    /// The element reports the new index as a string; a missing or non-numeric value is
    /// ignored.
    /// </summary>
    private async Task HandleChange(ChangeEventArgs args) {
      if (!int.TryParse(args.Value as string, out var value)) {
        return;
      }
      // Skipping an unchanged index avoids raising SelectedIndexChanged twice for one selection.
      if (value == SelectedIndex) {
        return;
      }
      SelectedIndex = value;
      await SelectedIndexChanged.InvokeAsync(value);
    }
  }
}
