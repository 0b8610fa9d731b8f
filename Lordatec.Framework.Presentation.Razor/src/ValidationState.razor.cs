/*
 * Parameters of a dd-validation-state element, passed through as its visible, error and
 * error-visible attributes.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class ValidationState : RazorComponent {
    [Parameter]
    public string? ErrorMessage { get; set; }

    [Parameter]
    public bool IsVisible { get; set; }

    [Parameter]
    public bool ShowErrorMessage { get; set; }
  }
}
