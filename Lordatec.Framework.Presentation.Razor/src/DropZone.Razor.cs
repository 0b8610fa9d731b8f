/*
 * Turns pipe-separated onchange values from a dd-drop-zone element into drag callbacks for the
 * item that a drag has put in DragAndDropManager.CurrentItem. On every event, CanDrop is checked
 * against that item, and only a passing check raises DragEnter, DragOver, DragLeave or Drop. The
 * result also sets _canDrop, which is rendered as the can-drop attribute.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class DropZone : RazorComponent
{
    /// <summary>
    /// Called on every drag event with the current item, and never called while no item is set.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public Func<object, bool> CanDrop { get; set; } = null!;

    [Parameter]
    public EventCallback<DropZoneEventArgs> DragEnter { get; set; }

    [Parameter]
    public EventCallback<DropZoneEventArgs> DragOver { get; set; }

    [Parameter]
    public EventCallback<object> DragLeave { get; set; }

    [Parameter]
    public EventCallback<DropZoneEventArgs> Drop { get; set; }

    private bool _canDrop;

    private async Task HandleChangeEvent(ChangeEventArgs args)
    {
        // Values look like "drag-over|120.5|40": the event name comes first, then x and y.
        var eventValues = args.Value?.ToString()?.Split('|');
        if (eventValues == null || eventValues.Length == 0)
        {
            return;
        }

        var dropItem = DragAndDropManager.CurrentItem;
        var result = dropItem != null && CanDrop(dropItem);
        if (!result)
        {
            // reset can drop status
            _canDrop = false;
        }

        // An unknown event name matches no case, so only the reset above applies.
        switch (eventValues[0])
        {
            case "drag-enter":
            {
                if (result)
                {
                    // The can-drop attribute is set from enter and over only and cleared whenever
                    // the check fails or the item leaves or is dropped.
                    _canDrop = true;
                    await DragEnter.InvokeAsync(CreateEvent(dropItem, eventValues));
                }

                break;
            }
            case "drag-over":
            {
                if (result)
                {
                    _canDrop = true;
                    await DragOver.InvokeAsync(CreateEvent(dropItem, eventValues));
                }

                break;
            }
            case "drag-leave":
            {
                // Leave and drop clear the flag whether or not the item is accepted; drag-leave
                // needs no coordinates.
                _canDrop = false;
                if (result)
                {
                    await DragLeave.InvokeAsync(dropItem);
                }

                break;
            }
            case "drop":
            {
                _canDrop = false;
                if (result)
                {
                    await Drop.InvokeAsync(CreateEvent(dropItem, eventValues));
                }

                break;
            }
        }
    }

    private DropZoneEventArgs CreateEvent(object? dropItem, string[] eventValues)
    {
        // Enter, over and drop need both coordinates; a value without them throws instead of
        // raising the callback.
        if (eventValues.Length < 3)
        {
            throw new ArgumentException("This event requires x & y coordinates!");
        }

        // Only digits and a decimal point are allowed, so a coordinate that fails to parse, such
        // as "-3" or "1e2", becomes 0. Under the invariant culture, "12.5" parses to 12.5.
        return new DropZoneEventArgs(
            dropItem,
            double.TryParse(eventValues[1], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var x) ? x : 0,
            double.TryParse(eventValues[2], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var y) ? y : 0);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "dd-drop-zone");
        __builder.AddMultipleAttributes(1, AdditionalAttributes);
        __builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChangeEvent));
        __builder.AddAttribute(3, "id", Id);
        __builder.AddAttribute(4, "class", AdditionalClasses);
        __builder.AddAttribute(5, "can-drop", _canDrop);
        __builder.AddContent(6, ChildContent);
        __builder.CloseElement();
    }
}
