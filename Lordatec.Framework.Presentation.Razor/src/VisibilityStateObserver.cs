/*
 * After the first render, it registers itself with browser script under a random id and a
 * DotNetObjectReference, so the script can call OnVisibilityStateChanged. That method passes only
 * the visible case on to Visible. Disposing removes the registration by the same id and releases
 * the reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Renders nothing. It raises Visible each time the page becomes visible again, e.g. when the user
/// comes back to the browser tab (document visibilitychange).
/// </summary>
public class VisibilityStateObserver : ComponentBase, IAsyncDisposable
{
  /// <summary>
  /// Unique per instance, so the script can tell observers apart and remove just this one.
  /// </summary>
  private readonly string _observerId = Guid.NewGuid().ToString("N");
  private DotNetObjectReference<VisibilityStateObserver>? _dotNetRef;

  [Inject]
  private IJSRuntime JsRuntime { get; set; } = null!;

  [Parameter]
  public EventCallback Visible { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
  }

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    await base.OnAfterRenderAsync(firstRender);

    if (firstRender)
    {
      // Created once; until it is disposed, JavaScript can reach this instance through it.
      _dotNetRef = DotNetObjectReference.Create(this);
      await JsRuntime.InvokeVoidAsync("lordatecAddVisibilityStateObserver", _observerId, _dotNetRef);
    }
  }

  [JSInvokable]
  public Task OnVisibilityStateChanged(bool visible)
  {
    // A change to hidden (false) is ignored.
    return visible ? Visible.InvokeAsync() : Task.CompletedTask;
  }

  async ValueTask IAsyncDisposable.DisposeAsync()
  {
    // Null when no first render happened, so nothing was registered.
    if (_dotNetRef == null)
      return;

    try
    {
      // If the circuit is already gone, this call throws JSDisconnectedException, which is
      // swallowed; the reference is disposed either way.
      await JsRuntime.InvokeVoidAsync("lordatecRemoveVisibilityStateObserver", _observerId);
    }
    catch (JSDisconnectedException)
    { }
    finally
    {
      _dotNetRef.Dispose();
    }
  }
}
