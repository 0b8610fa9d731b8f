/*
 * Renders a dd-dialog custom element from the component's parameters and relays its events back to
 * .NET. The element reports its bounds as a JSON string through oninput, which HandleInput turns
 * into Bounds and BoundsChanged. It reports close requests through onchange, which HandleChange
 * forwards to CloseRequest. After the first render, the captured RootElement is passed to script
 * together with Bounds. The header, the body and the cascaded dialog attributes are nested inside
 * a dd-template child.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Lordatec.Framework.Presentation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

public class Dialog : RazorComponent
{
    /// <summary>
    /// Case-insensitive matching lets the script side send keys in a different case, for example
    /// lowercase ones, and still bind them to the Rectangle properties in HandleInput.
    /// </summary>
    private static readonly JsonSerializerOptions PropertyNameCaseInsensitive = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public RenderFragment? Header { get; set; }

    [Parameter]
    public EventCallback CloseRequest { get; set; }

    [Parameter]
    public bool IsModal { get; set; } = true;

    [Parameter]
    public DialogSize? MinSize { get; set; }

    [Parameter]
    public bool IsDraggable { get; set; }

    [Parameter]
    public bool IsResizable { get; set; }

    [Parameter]
    public Rectangle? Bounds { get; set; }

    [Parameter]
    public EventCallback<Rectangle> BoundsChanged { get; set; }

    [Parameter]
    public bool TopMost { get; set; } = true;

    [Parameter]
    public bool IsCloseButtonEnabled { get; set; } = true;

    [Parameter]
    public string? CloseIcon { get; set; }

    [Parameter]
    public string? CloseButtonTooltip { get; set; }

    [Parameter]
    public bool HideCloseButton { get; set; }

    /// <summary>
    /// Attributes to be applied to all <c>dialog</c> components
    /// </summary>
    [CascadingParameter]
    public DialogAdditionalAttributes? AdditionalDialogAttributes { get; set; }

    /// <summary>
    /// Blazor drops an attribute whose value is false or null. So opened, modeless, draggable,
    /// topmost and resizable appear only when true, and min-size appears only when MinSize has a
    /// value.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "dd-dialog");
        __builder.AddMultipleAttributes(1, AdditionalAttributes);
        __builder.AddAttribute(2, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
        __builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        __builder.AddAttribute(4, "class", AdditionalClasses);
        __builder.AddAttribute(5, "id", Id);
        __builder.AddAttribute(6, "opened", IsOpen);
        __builder.AddAttribute(7, "modeless", !IsModal);
        __builder.AddAttribute(8, "draggable", IsDraggable);
        __builder.AddAttribute(9, "topmost", TopMost);
        __builder.AddAttribute(10, "resizable", IsResizable);
        RenderTreeBuilder builder = __builder;
        int num = 11;
        string text = "min-size";
        DialogSize? minSize = MinSize;
        builder.AddAttribute(num, text, minSize.HasValue ? EnumEx.ToAttribute(minSize.GetValueOrDefault()) : null);
        // Captures the rendered dd-dialog element so SetBoundsAsync can hand it to script.
        __builder.AddElementReferenceCapture(12, delegate(ElementReference __value)
        {
            RootElement = __value;
        });
        __Blazor.Lordatec.Framework.Presentation.Razor.BusyIndicator.TypeInference.CreateCascadingValue_0<BusyIndicator.State>(__builder, 13, 14, true, 15, null, 16, delegate(RenderTreeBuilder __builder2)
        {
            __builder2.OpenElement(17, "dd-template");
            __builder2.OpenElement(18, "div");
            __builder2.AddAttribute(19, "class", "dd-dialog-content dd-column-layout dd-full-height");
            // The cascaded attributes go on the inner content div, not on the outer dd-dialog
            // element.
            __builder2.AddMultipleAttributes(20, AdditionalDialogAttributes);
            // The header element, with its close button settings, exists only when a Header
            // fragment is given. CloseIcon falls back to "close" and the tooltip falls back to the
            // shared translations.
            if (Header != null)
            {
                __builder2.OpenElement(21, "dd-dialog-header");
                __builder2.AddAttribute(22, "close-icon", CloseIcon ?? "close");
                __builder2.AddAttribute(23, "hide-close-button", HideCloseButton);
                __builder2.AddAttribute(24, "disable-close-button", !IsCloseButtonEnabled);
                __builder2.AddAttribute(25, "close-button-tooltip", CloseButtonTooltip ?? ComponentInitializer.Translations.CloseButtonTooltip);
                __builder2.AddContent(26, Header);
                __builder2.CloseElement();
            }
            __builder2.OpenElement(27, "div");
            __builder2.AddAttribute(28, "class", "dd-dialog-body dd-fill");
            __builder2.AddContent(29, ChildContent);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        });
        __builder.CloseElement();
    }

    /// <summary>
    /// Sets IsOpen locally and re-renders, as Close does. A parent that passes IsOpen replaces this
    /// value on its next render.
    /// </summary>
    public void Open()
    {
        IsOpen = true;
        StateHasChanged();
    }

    public void Close()
    {
        IsOpen = false;
        StateHasChanged();
    }

    protected ElementReference RootElement { get; private set; }

    [Inject]
    protected IJSRuntime JsRuntime { get; set; } = null!;

    /// <summary>
    /// Bounds are pushed to script only on the first render, once the element reference exists.
    /// Later changes to Bounds are not sent through this path.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            await SetBoundsAsync();
        }
    }

    /// <summary>
    /// A non-string value is ignored. Otherwise the JSON is parsed into Bounds and the new value is
    /// reported through BoundsChanged. Malformed JSON makes Deserialize throw a JsonException.
    /// </summary>
    protected async Task HandleInput(ChangeEventArgs args)
    {
        string? strBounds = args.Value as string;
        if (strBounds == null)
        {
            return;
        }
        Bounds = JsonSerializer.Deserialize<Rectangle>(strBounds, PropertyNameCaseInsensitive);
        await BoundsChanged.InvokeAsync(Bounds!);
    }

    /// <summary>
    /// Only the "closeRequested" value is forwarded, and only while the dialog is open. The dialog
    /// does not close itself, so the CloseRequest handler decides whether to set IsOpen to false.
    /// </summary>
    protected async Task HandleChange(ChangeEventArgs args)
    {
        if (args.Value as string == "closeRequested" && IsOpen)
        {
            await CloseRequest.InvokeAsync(true);
        }
    }

    private async Task SetBoundsAsync()
    {
        if (Bounds != null && RootElement.IsValid())
        {
            await JsRuntime.InvokeVoidAsync("lordatecSetDialogBounds", RootElement, Bounds);
        }
    }

    /// <summary>
    /// Cascading parameters are matched by type, so a dedicated dictionary type keeps these
    /// attributes apart from any other cascaded dictionary.
    /// </summary>
    public sealed class DialogAdditionalAttributes : Dictionary<string, object> { }
}
