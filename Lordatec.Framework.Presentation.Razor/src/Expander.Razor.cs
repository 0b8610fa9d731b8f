/*
 * Renders a dd-expander element with Header in the summary slot. It keeps IsOpen in step with the
 * element's onchange events and reports changes through IsOpenChanged and, when opening, through
 * Open.
 */
using System;
using System.Threading.Tasks;
using Lordatec.Framework.Presentation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class Expander : RazorComponent
{
    [Parameter]
    public RenderFragment? Header { get; set; }

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter]
    public EventCallback Open { get; set; }

    [Parameter]
    public bool IsEnabled { get; set; } = true;

    [Parameter]
    public bool IsSelected { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "dd-expander");
        __builder.AddMultipleAttributes(1, AdditionalAttributes);
        __builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        __builder.AddAttribute(3, "id", Id);
        __builder.AddAttribute(4, "class", AdditionalClasses);
        __builder.AddAttribute(5, "opened", IsOpen);
        __builder.AddAttribute(6, "disabled", !IsEnabled);
        __builder.AddAttribute(7, "selected", IsSelected);
        __builder.OpenElement(8, "span");
        __builder.AddAttribute(9, "slot", "summary");
        __builder.AddAttribute(10, "class", "dd-expander-header");
        __builder.AddContent(11, Header);
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\r\n   ");
        __builder.AddContent(13, ChildContent);
        __builder.CloseElement();
    }

    /// <summary>
    /// The event value is unboxed as a bool, and a null value keeps the current state. A value
    /// equal to IsOpen returns without any callbacks. For example, a closed expander receiving true
    /// sets IsOpen, raises IsOpenChanged(true) and then Open. An open one receiving false raises
    /// only IsOpenChanged(false).
    /// </summary>
    protected virtual async Task HandleChange(ChangeEventArgs args)
    {
        var isOpen = (bool)(args.Value ?? IsOpen);
        if (isOpen == IsOpen)
        {
            return;
        }

        IsOpen = isOpen;
        await IsOpenChanged.InvokeAsync(isOpen);
        if (isOpen)
        {
            await Open.InvokeAsync(true);
        }
    }
}
