/*
 * Renders nothing and reports browser full-screen changes. After the first render it registers
 * itself with JavaScript under a random per-instance id and reads the current state into
 * IsFullScreen. OnFullScreenStateChanged is JSInvokable so that the registered JavaScript side can
 * call it, and it raises FullScreen or NormalScreen. The initial read sets IsFullScreen without
 * raising either callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using System;
using System.Threading.Tasks;

namespace Lordatec.Framework.Presentation.Razor;

#pragma warning disable 1591

public class FullScreenObserver : ComponentBase, IAsyncDisposable
{
  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
  }

  [Inject]
  private IJSRuntime JsRuntime { get; set; } = null!;

  [Parameter]
  public EventCallback FullScreen { get; set; }

  [Parameter]
  public EventCallback NormalScreen { get; set; }

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    await base.OnAfterRenderAsync(firstRender);

    if (firstRender)
    {
      _dotNetRef = DotNetObjectReference.Create(this);
      await JsRuntime.InvokeVoidAsync("lordatecAddFullScreenObserver", _observerId, _dotNetRef);

      bool currentState = await JsRuntime.InvokeAsync<bool>("lordatecGetFullScreenState");
      IsFullScreen = currentState;
    }
  }

  public bool IsFullScreen { get; private set; }

  [JSInvokable]
  public Task OnFullScreenStateChanged(bool state)
  {
    IsFullScreen = state;

    return (IsFullScreen ? FullScreen : NormalScreen).InvokeAsync();
  }

  readonly string _observerId = Guid.NewGuid().ToString("N");
  DotNetObjectReference<FullScreenObserver>? _dotNetRef = null;

  async ValueTask IAsyncDisposable.DisposeAsync()
  {
    // Nothing was registered if the first render never happened. A lost JavaScript connection
    // during removal is ignored, and the reference is disposed in every case.
    if (_dotNetRef == null)
      return;

    try
    {
      await JsRuntime.InvokeVoidAsync("lordatecRemoveFullScreenObserver", _observerId);
    }
    catch (JSDisconnectedException)
    { }
    finally
    {
      _dotNetRef?.Dispose();
    }
  }
}
