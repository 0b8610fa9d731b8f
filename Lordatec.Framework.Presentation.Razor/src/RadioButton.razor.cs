/*
 * Renders a dd-radio-button element and keeps IsChecked in step with its state through JavaScript.
 * After the first render it passes the captured element and a .NET object reference to the script
 * function lordatecSetRadioButtonObserver. Script holding that reference can report values through
 * the JSInvokable HandleChange. The reference is created in the constructor and disposed with the
 * component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

public class RadioButton : FocusTarget, IDisposable {
  private readonly Microsoft.JSInterop.DotNetObjectReference<RadioButton> _jsRef;

  public RadioButton() {
    _jsRef = Microsoft.JSInterop.DotNetObjectReference.Create(this);
  }

  [Parameter]
  public bool IsChecked { get; set; }
  [Parameter]
  public EventCallback<bool> IsCheckedChanged { get; set; }
  [Parameter]
  public EventCallback Check { get; set; }
  [Parameter]
  public bool IsEnabled { get; set; } = true;
  [Inject]
  private Microsoft.JSInterop.IJSRuntime JsRuntime { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenElement(0, "dd-radio-button");
    builder.AddMultipleAttributes(1, AdditionalAttributes);
    // Clicks stop propagating here, so they do not reach handlers on parent elements.
    builder.AddEventStopPropagationAttribute(2, "onclick", true);
    builder.AddAttribute(3, "id", Id);
    builder.AddAttribute(4, "class", AdditionalClasses);
    builder.AddAttribute(5, "checked", IsChecked);
    builder.AddAttribute(6, "disabled", !IsEnabled);
    builder.AddAttribute(7, "autofocus", AutoFocus);
    // The captured element is the one passed to the script after the first render.
    builder.AddElementReferenceCapture(8, element => FocusElement = element);
    builder.AddContent(9, ChildContent);
    builder.CloseElement();
  }

  void IDisposable.Dispose() => _jsRef.Dispose();

  protected override async Task OnAfterRenderAsync(bool firstRender) {
    await base.OnAfterRenderAsync(firstRender);
    if (firstRender) {
      await JsRuntime.InvokeVoidAsync(
        "lordatecSetRadioButtonObserver",
          FocusElement,
          _jsRef
        );
    }
  }

  [Microsoft.JSInterop.JSInvokable]
  public async Task HandleChange(string value) {
    // Only the string "on" counts as checked; any other value, including null, means unchecked.
    bool isChecked = value == "on";
    // A report that matches the current state returns early, so callbacks fire only on real
    // changes, and Check fires only when the button becomes checked.
    if (isChecked == IsChecked) return;
    IsChecked = isChecked;
    await IsCheckedChanged.InvokeAsync(isChecked);
    if (isChecked) {
      await Check.InvokeAsync(true);
    }
  }
}
