/*
 * A component that renders nothing and focuses its cascaded parent through JavaScript when the
 * receiver it registers with On is invoked, provided the parent implements IFocusTarget.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

public sealed class Focus : IComponent, IDisposable
{
  private ViewAction.IRegisterReceiver? _connectedViewAction;

  [Parameter, EditorRequired]
  public ViewAction.IRegisterReceiver? On { private get; set; }

  [CascadingParameter]
  private ParentInfo? ParentInfo { get; set; }

  [Inject]
  public IJSRuntime? JsRuntime { private get; set; }

  /// <summary>
  /// No render handle is kept, so this component never renders anything.
  /// </summary>
  public void Attach(RenderHandle renderHandle)
  {
  }

  public Task SetParametersAsync(ParameterView parameters)
  {
    parameters.SetParameterProperties(this);

    // When On is unchanged across parameter updates, nothing is re-registered. A changed On
    // detaches the old receiver before the new one is registered.
    if (ReferenceEquals(_connectedViewAction, On))
      return Task.CompletedTask;

    _connectedViewAction?.RemoveReceiver();
    _connectedViewAction = On;

    _connectedViewAction?.SetReceiverAndInvokeOnce(OnFocusRequested);

    return Task.CompletedTask;
  }

  private async Task OnFocusRequested()
  {
    // An ancestor must cascade ParentInfo. A parent that is not an IFocusTarget is ignored.
    Check.State(ParentInfo != null, nameof(ParentInfo) + " != null");

    if (ParentInfo.Parent is IFocusTarget parent)
      await parent.FocusAsync(JsRuntime);
  }

  public void Dispose()
  {
    _connectedViewAction?.RemoveReceiver();
  }
}
