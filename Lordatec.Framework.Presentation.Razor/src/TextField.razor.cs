/*
 * A single-line string input; each input event stores the text, and read-only mode shows it in a
 * span.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class TextField : InputField<string>, ITextFocusTarget {
    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public bool IsAlphaNumeric { get; set; }

    [Parameter]
    public bool? AutoSelect { get; set; }

    protected virtual void HandleInput(ChangeEventArgs args) {
      // A missing value becomes an empty string rather than null.
      CurrentValueAsString = args.Value as string ?? string.Empty;
    }

    protected override bool TryParseValueFromString(string value, out string result, out string validationErrorMessage) {
      result = value;
      validationErrorMessage = null;
      return true;
    }

    /// <summary>
    /// IsAlphaNumeric sets both input type and input mode to url; otherwise null leaves the
    /// attributes off.
    /// </summary>
    private string? InputType => !IsAlphaNumeric ? null : "url";
    private string? InputMode => !IsAlphaNumeric ? null : "url";
  }
}
