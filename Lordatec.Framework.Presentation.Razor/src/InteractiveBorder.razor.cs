/*
 * Wraps content in a dd-interactive-border element and turns its change events into typed
 * callbacks. The element reports each interaction as a pipe-separated string in the change value,
 * with the event name first. HandleChange chooses the callback for that name. ParsePoint reads
 * coordinates from fields two and three, and ParseResizeDirection reads a direction code from
 * field four. Event names it does not know are ignored.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;

namespace Lordatec.Framework.Presentation.Razor;

public class InteractiveBorder : RazorComponent
{

   #region Properties

   [Parameter]
   public bool IsMouseInteractionEnabled { get; set; } = true;

   [Parameter]
   public double? HeaderHeight { get; set; }

   [Parameter]
   public EventCallback<bool> IsMouseOverChanged { get; set; }

   [Parameter]
   public EventCallback<Point> StartMove { get; set; }
   [Parameter]
   public EventCallback<Point> Move { get; set; }
   [Parameter]
   public EventCallback<Point> EndMove { get; set; }

   [Parameter]
   public EventCallback<(ResizeDirection Direction, Point StartPosition)> StartResize { get; set; }
   [Parameter]
   public EventCallback<Point> Resize { get; set; }
   [Parameter]
   public EventCallback<Point> EndResize { get; set; }

   [Parameter]
   public EventCallback HeaderClick { get; set; }

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "dd-interactive-border");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", AdditionalClasses);
      builder.AddAttribute(4, "mouse-disabled", !IsMouseInteractionEnabled);
      builder.AddAttribute(5, "header-height", HeaderHeight);
      builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
      builder.AddContent(7, ChildContent);
      builder.CloseElement();
   }

   #endregion
   #region General methods

   /// <summary>
   /// Virtual, so derived components can intercept or extend event handling. For example,
   /// "start-resize|10.5|20|ne" raises StartResize with (NorthEast, (10.5, 20)).
   /// </summary>
   protected virtual Task HandleChange(ChangeEventArgs args)
   {
      // A null change value yields a null array, and the event is dropped.
      string[]? eventValues = args.Value?.ToString()?.Split('|');
      if(eventValues == null || eventValues.Length == 0)
      {
         return Task.CompletedTask;
      }

      string eventName = eventValues[0];

      switch(eventName)
      {
         case "is-mouse-over":
            Check.State(eventValues.Length >= 2, "Missing mouse over state in event values");
            // Boolean.TryParse ignores case, so "True" gives true, and any text that does not
            // parse gives false.
            return IsMouseOverChanged.InvokeAsync(Boolean.TryParse(eventValues[1], out bool state) && state);

         case "start-move":
            return StartMove.InvokeAsync(ParsePoint(eventValues));

         case "move":
            return Move.InvokeAsync(ParsePoint(eventValues));

         case "end-move":
            return EndMove.InvokeAsync(ParsePoint(eventValues));

         case "start-resize":
            // Reads the direction from the fourth field and the point from the second and third,
            // so this event needs at least four fields.
            return StartResize.InvokeAsync((ParseResizeDirection(eventValues), ParsePoint(eventValues)));

         case "resize":
            return Resize.InvokeAsync(ParsePoint(eventValues));

         case "end-resize":
            return EndResize.InvokeAsync(ParsePoint(eventValues));

         case "header-click":
            // Carries no payload, and any fields after the name are ignored.
            return HeaderClick.InvokeAsync();
         default:
            return Task.CompletedTask;
      }
   }

   private ResizeDirection ParseResizeDirection(string[] eventValues)
   {
      Check.Argument(eventValues.Length >= 4, "InteractiveBorder change event requires a resize direction!");

      // Unknown or empty direction codes fall back to SouthEast instead of failing.
      return eventValues[3] switch
      {
         "n" => ResizeDirection.North,
         "ne" => ResizeDirection.NorthEast,
         "e" => ResizeDirection.East,
         "se" => ResizeDirection.SouthEast,
         "s" => ResizeDirection.South,
         "sw" => ResizeDirection.SouthWest,
         "w" => ResizeDirection.West,
         "nw" => ResizeDirection.NorthWest,
         _ => ResizeDirection.SouthEast
      };
   }

   private static Point ParsePoint(string[] eventValues)
   {
      Check.Argument(eventValues.Length >= 3, "InteractiveBorder change event requires x & y coordinates!");
      // A failed parse leaves 0. AllowDecimalPoint alone permits no sign, whitespace or group
      // separator, so "12.5" gives 12.5 but "-5" gives 0.
      double.TryParse(eventValues[1], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double x);
      double.TryParse(eventValues[2], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double y);
      return new Point(x, y);
   }

   #endregion

}
