using System.Diagnostics.CodeAnalysis;

using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class Toolbar : RazorComponent {
    // Used to create a new key, when the render tree changes.
    private long _key;

    [Parameter]
    public bool IsOverflowMenuEnabled { get; set; }

    /// <summary>
    /// With the overflow menu on, every render bumps the key, so the next render replaces the
    /// toolbar element instead of diffing it.
    /// </summary>
    protected override void OnAfterRender(bool firstRender) {
      base.OnAfterRender(firstRender);

      if (IsOverflowMenuEnabled) {
        _key++; // Creates a new key, to replace the old one that was used in the last pass.
      }
    }
  }
}
