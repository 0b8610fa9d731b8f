/*
 * Renders a dd-password-field element bound to a string value. Every input event is pushed into
 * CurrentValueAsString, and the Enter key is reported through the OnEnter callback. Parsing never
 * fails, so the typed text is the stored value, and the captured element reference serves as the
 * focus target.
 */
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.Framework.Presentation.Razor;

public class PasswordField : InputField<string>, ITextFocusTarget {

   #region OnEnter

   /// <summary>
   /// The handler to invoke when the user hits the Return key (called OnEnter, because Return is not a valid C# identifier)
   /// </summary>
   [Parameter]
   public EventCallback OnEnter { get; set; }

   /// <summary>
   /// Only the key value "Enter" triggers OnEnter, and other keys are ignored. The value needs no
   /// commit here because input events already keep it current.
   /// </summary>
   private async Task HandleKeyDown(KeyboardEventArgs e) {
      if (e.Key == "Enter") {
         await OnEnter.InvokeAsync();
      }
   }

   #endregion

   protected virtual void HandleInput(ChangeEventArgs args) {
      // A null or non-string event value becomes an empty string, so the value set from input is
      // never null.
      CurrentValueAsString = args.Value as string ?? string.Empty;
   }

   /// <summary>
   /// This always succeeds and returns the text unchanged, so this field never reports a parse
   /// error.
   /// </summary>
   protected override bool TryParseValueFromString(string value, out string result, out string validationErrorMessage) {
      result = value;
      validationErrorMessage = null;
      return true;
   }

   protected override void BuildRenderTree(RenderTreeBuilder builder) {
      builder.OpenElement(0, "dd-password-field");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
      builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
      builder.AddAttribute(4, "id", Id);
      builder.AddAttribute(5, "class", "dd-form-item " + AdditionalClasses);
      builder.AddAttribute(6, "label", Label);
      builder.AddAttribute(7, "value", CurrentValue);
      builder.AddAttribute(8, "disabled", !IsEnabled);
      builder.AddAttribute(9, "autofocus", AutoFocus);
      builder.AddAttribute(10, "modified", IsModified);
      builder.AddAttribute(11, "invalid", IsInvalid);
      builder.AddAttribute(12, "error", ErrorMessage);
      builder.AddElementReferenceCapture(13, value => FocusElement = value);
      builder.AddContent(14, ChildContent);
      builder.CloseElement();
   }
}
