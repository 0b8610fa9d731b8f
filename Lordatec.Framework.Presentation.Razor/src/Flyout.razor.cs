/*
 * Wraps the dd-flyout custom element. Each parameter is mirrored to an element attribute, the
 * header and body are placed inside a dd-template, and the element's change events report closing
 * back to .NET. A close request from the element is only forwarded to CloseRequest, which leaves
 * the decision to the parent. A completed close updates IsOpen and raises IsOpenChanged, so a
 * two-way binding follows. NotifyTargetMoved lets callers ask the JavaScript side to reposition
 * after the anchor has moved.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using System.Threading.Tasks;

namespace Lordatec.Framework.Presentation.Razor;

#pragma warning disable 1591

public class Flyout : RazorComponent
{
  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
    __builder.OpenElement(0, "dd-flyout");
    __builder.AddMultipleAttributes(1, AdditionalAttributes);
    __builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
    // Clicks inside the flyout stop propagating, so handlers on ancestor elements do not see them.
    __builder.AddEventStopPropagationAttribute(3, "onclick", true);
    __builder.AddAttribute(4, "id", Id);
    __builder.AddAttribute(5, "class", AdditionalClasses);
    __builder.AddAttribute(6, "opened", IsOpen);
    __builder.AddAttribute(7, "for", For);
    // The element expects the inverse flag, so the default IsModal of true renders modeless as
    // false.
    __builder.AddAttribute(8, "modeless", !IsModal);
    __builder.AddAttribute(9, "auto-close", AutoClose);
    __builder.AddAttribute(10, "close-on-outside-click", CloseOnOutsideClick);
    __builder.AddAttribute(11, "close-on-button-click", CloseOnButtonClick);
    __builder.AddAttribute(12, "placement", Placement.ToAttribute());
    __builder.AddAttribute(13, "auto-flip", AutoFlip);
    __builder.AddAttribute(14, "width", Width);
    __builder.AddAttribute(15, "height", Height);
    __builder.AddElementReferenceCapture(16, __value => _flyoutRef = __value);
    // Cascades a fixed null BusyIndicator.State, so content inside the flyout does not pick up a
    // busy state cascaded from outside it.
    __builder.OpenComponent<CascadingValue<BusyIndicator.State>>(17);
    __builder.AddComponentParameter(18, "IsFixed", true);
    __builder.AddComponentParameter(19, "Value", (BusyIndicator.State?)null);
    __builder.AddComponentParameter(20, "ChildContent", (RenderFragment)((__builder2) => {
      __builder2.OpenElement(21, "dd-template");
      __builder2.OpenElement(22, "div");
      __builder2.AddAttribute(23, "class", "dd-flyout-content dd-column-layout dd-full-height");
      if (Header != null)
      {
        __builder2.OpenElement(24, "dd-flyout-header");
        // The close-button settings are emitted only together with the header, so they have no
        // effect when Header is null; the tooltip falls back to the shared translation text.
        __builder2.AddAttribute(25, "hide-close-button", HideCloseButton);
        __builder2.AddAttribute(26, "disable-close-button", !IsCloseButtonEnabled);
        __builder2.AddAttribute(27, "close-button-tooltip", CloseButtonTooltip ?? ComponentInitializer.Translations.CloseButtonTooltip);
        __builder2.AddContent(28, Header);
        __builder2.CloseElement();
      }
      __builder2.OpenElement(29, "div");
      __builder2.AddAttribute(30, "class", "dd-flyout-body dd-fill dd-flow-direction-column");
      __builder2.AddContent(31, ChildContent);
      __builder2.CloseElement();
      __builder2.CloseElement();
      __builder2.CloseElement();
    }));
    __builder.CloseComponent();
    __builder.CloseElement();
  }

  [Inject]
  private IJSRuntime JsRuntime { get; set; } = null!;

  [Parameter]
  public bool IsOpen { get; set; } = false;

  [Parameter]
  public EventCallback<bool> IsOpenChanged { get; set; }

  [Parameter]
  public bool IsModal { get; set; } = true;

  [Parameter]
  public bool AutoClose { get; set; } = true;

  [Parameter]
  public bool CloseOnOutsideClick { get; set; } = true;

  [Parameter]
  public string? For { get; set; } = null;

  [Parameter]
  public bool CloseOnButtonClick { get; set; }

  [Parameter]
  public EventCallback CloseRequest { get; set; }

  [Parameter]
  public RenderFragment? Header { get; set; }

  [Parameter]
  public bool IsCloseButtonEnabled { get; set; } = true;

  [Parameter]
  public string? CloseButtonTooltip { get; set; } = null;

  [Parameter]
  public bool HideCloseButton { get; set; } = false;

  [Parameter]
  public Placement Placement { get; set; } = Placement.Bottom;

  [Parameter]
  public bool AutoFlip { get; set; }

  [Parameter]
  public string? Width { get; set; }

  [Parameter]
  public string? Height { get; set; }

  private ElementReference _flyoutRef = default!;

  /// <summary>
  /// Call this if the triggering element has been moved while the flyout is open.
  /// This way the positioning algorithm is updated with the current position of the triggering element.
  /// </summary>
  public async Task NotifyTargetMoved()
  {
    // The reference stays default until the element has been rendered, so the call is skipped
    // while it is not valid.
    if (_flyoutRef.IsValid())
      await JsRuntime.InvokeVoidAsync("lordatecNotifyFlyoutTargetMoved", _flyoutRef);
  }

  protected virtual async Task HandleChange(ChangeEventArgs args)
  {
    // Any value other than the two handled ones is ignored.
    switch (args.Value as string)
    {
      case "closeRequested":
        // Forwarded only while open, so a request that arrives after the flyout has already closed
        // raises nothing.
        if (IsOpen)
          await CloseRequest.InvokeAsync(true);

        break;

      case "closed":
        // IsOpen is set locally first so the component stays in step even when the parent does not
        // bind it; the guard prevents a second IsOpenChanged once already closed.
        if (IsOpen)
        {
          IsOpen = false;
          await IsOpenChanged.InvokeAsync(false);
        }

        break;
    }
  }
}
