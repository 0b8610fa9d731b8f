/*
 * Wraps child content in a div and reports the div's size changes as a Rectangle through Resize.
 * After the first render, the captured element is observed through ObserveSize, and the returned
 * subscription is disposed with the component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class ResizeObserver : RazorComponent, IAsyncDisposable {
  private ElementReference _elementRef;
  private IAsyncDisposable? _sizeSubscription;

  [Parameter]
  public EventCallback<Rectangle> Resize { get; set; }

  [Inject]
  private Microsoft.JSInterop.IJSRuntime JsRuntime { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenElement(0, "div");
    builder.AddMultipleAttributes(1, AdditionalAttributes);
    builder.AddAttribute(2, "id", Id);
    builder.AddAttribute(3, "class", "dd-resize-observer " + AdditionalClasses);
    builder.AddElementReferenceCapture(4, element => _elementRef = element);
    builder.AddContent(5, ChildContent);
    builder.CloseElement();
  }

  protected override async Task OnAfterRenderAsync(bool firstRender) {
    if (firstRender) {
      // The element reference is filled in only once the element has rendered, so the subscription
      // starts here and only once.
      _sizeSubscription = await _elementRef.ObserveSize(JsRuntime, OnSizeChanged);
    }

    await base.OnAfterRenderAsync(firstRender);
  }

  /// <summary>
  /// Because this is async void, the code reporting the size does not wait for the Resize handler
  /// to finish.
  /// </summary>
  private async void OnSizeChanged(Rectangle rect) => await Resize.InvokeAsync(rect);

  /// <summary>
  /// If no subscription was made, a completed default ValueTask is returned.
  /// </summary>
  ValueTask IAsyncDisposable.DisposeAsync() => _sizeSubscription?.DisposeAsync() ?? default;
}
