using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Base class for click target components.
/// </summary>
public abstract class ClickTarget : FocusTarget, IClickTarget
{
    /// <summary>
    /// Occurs when the target is clicked.
    /// </summary>
    [Parameter]
    public EventCallback Click { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the <see cref="Click" /> event can be triggered.
    /// </summary>
    [Parameter]
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Callback for the Element.click event.
    /// </summary>
    /// <param name="args">Mouse event arguments.</param>
    protected virtual Task HandleClick(MouseEventArgs args)
    {
        // Detail is the click count. Only the first click of a sequence passes, so a double-click
        // raises Click once, through the interceptor chain.
        return args.Detail <= 1 ? ((IClickTarget)this).ClickHandler.InvokeAsync(Click) : Task.CompletedTask;
    }

    ClickHandler IClickTarget.ClickHandler { get; } = new();
}
