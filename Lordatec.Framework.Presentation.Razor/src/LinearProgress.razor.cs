/*
 * Renders a dd-linear-progress element for a bar with progress and buffer amounts, an optional
 * label, reversed direction and an indeterminate mode.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;

namespace Lordatec.Framework.Presentation.Razor;

public class LinearProgress : RazorComponent
{

   #region Properties

   [Parameter]
   public bool IsIndeterminate { get; set; }

   [Parameter]
   public double Progress { get; set; }

   /// <summary>
   /// Buffer defaults to 1 while Progress defaults to 0.
   /// </summary>
   [Parameter]
   public double Buffer { get; set; } = 1;

   [Parameter]
   public string? Label { get; set; }

   [Parameter]
   public bool Reverse { get; set; }

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "dd-linear-progress");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", AdditionalClasses);
      // Progress and buffer are still sent when this is true.
      builder.AddAttribute(4, "indeterminate", IsIndeterminate);
      // Invariant culture keeps a dot separator, so 0.25 stays "0.25".
      builder.AddAttribute(5, "progress", Progress.ToString(CultureInfo.InvariantCulture));
      builder.AddAttribute(6, "label", Label);
      builder.AddAttribute(7, "reverse", Reverse);
      builder.AddAttribute(8, "buffer", Buffer.ToString(CultureInfo.InvariantCulture));
      builder.AddContent(9, ChildContent);
      builder.CloseElement();
   }

   #endregion
}
