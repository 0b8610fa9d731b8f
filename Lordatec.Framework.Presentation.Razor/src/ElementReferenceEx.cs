/*
 * Extension methods that call named JavaScript functions through IJSRuntime to focus, click,
 * measure or observe a rendered element. Every method first checks IsValid and throws
 * InvalidOperationException for an element that has not been rendered yet. The two observe methods
 * create a private observer whose DotNetObjectReference is passed to the script, so the script can
 * call SizeChanged or IntersectionChanged back. The caller gets that observer as IAsyncDisposable
 * and must dispose it to unregister on the script side and release the reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

public static class ElementReferenceEx
{
  /// <summary>
  /// Blazor assigns an Id when it captures the element during rendering. A default ElementReference
  /// has no Id, so this returns false before the first render.
  /// </summary>
  public static bool IsValid(this ElementReference element)
  {
    return !string.IsNullOrEmpty(element.Id);
  }

  public static Task AutoFocusAsync(this ElementReference element, IJSRuntime jsRuntime)
  {
    if (!element.IsValid())
      throw new InvalidOperationException("Cannot apply auto-focus on an element that has not been rendered yet.");

    return jsRuntime.InvokeVoidAsync("lordatecApplyAutoFocus", element).AsTask();
  }

  public static async Task<Rectangle> GetBoundsAsync(this ElementReference element, IJSRuntime jsRuntime)
  {
    if (!element.IsValid())
      throw new InvalidOperationException("Cannot get the bounds of an element that has not been rendered yet.");

    return await jsRuntime.InvokeAsync<Rectangle>("lordatecGetElementBounds", element);
  }

  public static async Task TriggerClickAsync(this ElementReference element, IJSRuntime jsRuntime)
  {
    if (!element.IsValid())
      throw new InvalidOperationException("Cannot trigger click of an element that has not been rendered yet.");

    await jsRuntime.InvokeVoidAsync("lordatecTriggerClick", element);
  }

  public static async Task<IAsyncDisposable> ObserveSize(this ElementReference element, IJSRuntime jsRuntime, Action<Rectangle> callback)
  {
    if (!element.IsValid())
      throw new InvalidOperationException("Cannot observe size óf an element that has not been rendered yet.");

    // The observer is built before the script call so that its Reference exists and can be passed
    // to the script.
    var observer = new ResizeObserver(callback, jsRuntime, element);
    await jsRuntime.InvokeVoidAsync("lordatecObserveElementSize", element, observer.Reference);

    return observer;
  }

  public static async Task<IAsyncDisposable> ObserveIntersection(this ElementReference element,
    IJSRuntime jsRuntime, Action<bool> callback, ElementReference? root = null)
  {
    if (!element.IsValid())
      throw new InvalidOperationException("Cannot observe intersection of an element that has not been rendered yet.");

    var observer = new IntersectionObserver(callback, jsRuntime, element);
    // root is forwarded as given, so the script receives null when no root element is supplied.
    await jsRuntime.InvokeVoidAsync("lordatecObserveElementIntersection", element, observer.Reference, root);

    return observer;
  }

  /// <summary>
  /// Forwards each bounding box the script reports to the caller's callback. It keeps the element
  /// so that disposal can unregister the same element.
  /// </summary>
  private sealed class ResizeObserver : IAsyncDisposable
  {
    private readonly Action<Rectangle> _callback;
    private readonly IJSRuntime _jsRuntime;
    private readonly ElementReference _element;

    public ResizeObserver(Action<Rectangle> callback, IJSRuntime jsRuntime, ElementReference element)
    {
      _callback = callback;
      _jsRuntime = jsRuntime;
      _element = element;

      Reference = DotNetObjectReference.Create(this);
    }

    public DotNetObjectReference<ResizeObserver> Reference { get; }

    /// <summary>
    /// JSInvokable lets the script call this method through Reference.
    /// </summary>
    [JSInvokable]
#pragma warning disable CA1822
    public void SizeChanged(Rectangle boundingBox)
    {
      _callback(boundingBox);
    }
#pragma warning restore CA1822

    public async ValueTask DisposeAsync()
    {
      // Reference is disposed only after this call, because the call passes it as an argument.
      await _jsRuntime.InvokeVoidAsync("lordatecUnobserveElementSize", _element, Reference);
      Reference.Dispose();
    }
  }

  /// <summary>
  /// Follows the same pattern as ResizeObserver but forwards a flag that says whether the element
  /// intersects.
  /// </summary>
  private sealed class IntersectionObserver : IAsyncDisposable
  {
    private readonly Action<bool> _callback;
    private readonly IJSRuntime _jsRuntime;
    private readonly ElementReference _element;

    public IntersectionObserver(Action<bool> callback, IJSRuntime jsRuntime, ElementReference element)
    {
      _callback = callback;
      _jsRuntime = jsRuntime;
      _element = element;

      Reference = DotNetObjectReference.Create(this);
    }

    public DotNetObjectReference<IntersectionObserver> Reference { get; }

    [JSInvokable]
#pragma warning disable CA1822
    public void IntersectionChanged(bool isIntersecting)
    {
      _callback(isIntersecting);
    }
#pragma warning restore CA1822

    public async ValueTask DisposeAsync()
    {
      // As in ResizeObserver, the script unregisters first and Reference is disposed afterwards.
      await _jsRuntime.InvokeVoidAsync("lordatecUnobserveElementIntersection", _element, Reference);
      Reference.Dispose();
    }
  }
}
