/*
 * Wraps content in a dd-draggable element whose onchange events drive a drag. On "drag-start" it
 * asks ItemFactory for the item and publishes it in DragAndDropManager.CurrentItem, where a
 * DropZone reads it. Any other value ends the drag and clears that item. IsDraggingChanged reports
 * both transitions, and the DragTemplate ghost is rendered only while dragging.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

public class Draggable : RazorComponent
{
    [Parameter]
    public bool CanDrag { get; set; } = true;

    [Parameter]
    public Func<object?>? ItemFactory { get; set; }

    [Parameter]
    public double? Threshold { get; set; }

    [Parameter]
    public bool UseRelativeGhostPosition { get; set; }

    [Parameter]
    public double? GhostX { get; set; }

    [Parameter]
    public double? GhostY { get; set; }

    [Parameter]
    public RenderFragment? DragTemplate { get; set; }

    [Parameter]
    public EventCallback<bool> IsDraggingChanged { get; set; }

    /// <summary>
    /// Controls whether DragTemplate content is rendered. The event callback re-renders this
    /// component after each change event, which refreshes the ghost.
    /// </summary>
    private bool _isDragging;

    private async Task HandleChangeEvent(ChangeEventArgs args)
    {
        if (args.Value?.ToString() == "drag-start")
        {
            // A null item from the factory cancels the start: no state changes and no callback
            // runs.
            var dragItem = ItemFactory?.Invoke();
            if (dragItem == null)
            {
                return;
            }

            _isDragging = true;
            DragAndDropManager.CurrentItem = dragItem;
            await IsDraggingChanged.InvokeAsync(true);
        }
        else
        {
            // IsDraggingChanged(false) runs while CurrentItem still holds the item, which is
            // cleared only afterwards.
            _isDragging = false;
            await IsDraggingChanged.InvokeAsync(false);
            DragAndDropManager.CurrentItem = null;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "dd-draggable");
        __builder.AddMultipleAttributes(1, AdditionalAttributes);
        __builder.AddAttribute(2, "id", Id);
        __builder.AddAttribute(3, "class", AdditionalClasses);
        __builder.AddAttribute(4, "threshold", Threshold);
        __builder.AddAttribute(5, "use-relative-ghost-position", UseRelativeGhostPosition);
        __builder.AddAttribute(6, "ghost-x", GhostX);
        __builder.AddAttribute(7, "ghost-y", GhostY);
        // Dragging is disabled on the element when there is no factory to produce an item, and
        // also when CanDrag is false.
        __builder.AddAttribute(8, "drag-disabled", ItemFactory == null || !CanDrag);
        __builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChangeEvent));
        if (DragTemplate != null)
        {
            __builder.OpenElement(10, "dd-template");
            __builder.AddAttribute(11, "slot", "ghost-template");
            __builder.OpenElement(12, "div");
            if (_isDragging)
            {
                __builder.AddContent(13, DragTemplate);
            }

            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.AddContent(14, ChildContent);
        __builder.CloseElement();
    }
}
