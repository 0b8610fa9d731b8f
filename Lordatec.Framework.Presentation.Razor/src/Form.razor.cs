/*
 * Renders a dd-form container and keeps its disabled state in sync through the lordatecDisableForm
 * JavaScript function, in addition to the disabled attribute on the div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using System.Threading.Tasks;

namespace Lordatec.Framework.Presentation.Razor
{
  #pragma warning disable 1591

  public class Form : RazorComponent
  {
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      __builder.OpenElement(0, "div");
      __builder.AddMultipleAttributes(1, AdditionalAttributes);
      __builder.AddAttribute(2, "id", Id);
      __builder.AddAttribute(3, "class", "dd-form " + AdditionalClasses);
      __builder.AddAttribute(4, "disabled", !IsEnabled);
      __builder.AddElementReferenceCapture(5, __value => _containerRef = __value);
      __builder.AddContent(6, ChildContent);
      __builder.CloseElement();
    }

    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    [Parameter]
    public bool IsEnabled { get; set; } = true;

    private ElementReference _containerRef = default!;
    private bool _htmlEnabled = true;
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
      await base.OnAfterRenderAsync(firstRender);

      // Runs on the first render and afterwards only when IsEnabled differs from the last state
      // sent. For example, switching from true to false sends disable=true once, and later renders
      // skip the call.
      if (_htmlEnabled == IsEnabled && !firstRender)
        return;

      _htmlEnabled = IsEnabled;
      await DisableTree(!IsEnabled);
    }

    private async Task DisableTree(bool disable) =>
      await JsRuntime.InvokeVoidAsync("lordatecDisableForm", _containerRef, disable);
  }
}
