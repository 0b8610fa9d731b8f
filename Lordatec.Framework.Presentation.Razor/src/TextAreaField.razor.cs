/*
 * A multi-line string input; each input event writes the text to CurrentValueAsString, and
 * read-only mode shows the value in a pre block.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class TextAreaField : InputField<string>, ITextFocusTarget {
    protected virtual void HandleInput(ChangeEventArgs args) {
      CurrentValueAsString = args.Value as string ?? string.Empty;
    }

    protected override bool TryParseValueFromString(string value, out string result, out string validationErrorMessage) {
      result = value;
      validationErrorMessage = null;
      return true;
    }
  }
}
