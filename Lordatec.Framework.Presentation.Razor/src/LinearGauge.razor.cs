/*
 * Renders a dd-linear-gauge element that shows Value on a scale from Lower to Upper. It adds an
 * optional Target marker, optional major, middle and minor tick steps, labels, flat styling and a
 * display Format. All numbers are written in invariant culture.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;

namespace Lordatec.Framework.Presentation.Razor;

public class LinearGauge : RazorComponent
{

   #region Properties

   [Parameter]
   public double Lower { get; set; }

   [Parameter]
   public double Upper { get; set; }

   [Parameter]
   public double Value { get; set; }

   [Parameter]
   public double? Major { get; set; }

   [Parameter]
   public double? Middle { get; set; }

   [Parameter]
   public double? Minor { get; set; }

   [Parameter]
   public bool ShowLabels { get; set; }

   [Parameter]
   public double? Target { get; set; }

   [Parameter]
   [EditorRequired]
   public string Format { get; set; } = null!;

   /// <summary>
   /// Defaults to true, so the gauge is flat unless a caller sets this to false.
   /// </summary>
   [Parameter]
   public bool Flat { get; set; } = true;

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "dd-linear-gauge");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", AdditionalClasses);
      // Invariant culture gives 1234.5 as "1234.5" in any server culture.
      builder.AddAttribute(4, "lower", Lower.ToString(CultureInfo.InvariantCulture));
      builder.AddAttribute(5, "upper", Upper.ToString(CultureInfo.InvariantCulture));
      // The null-conditional yields a null string when Target is unset, so the attribute is
      // omitted rather than set to empty.
      builder.AddAttribute(6, "target", Target?.ToString(CultureInfo.InvariantCulture));
      builder.AddAttribute(7, "value", Value.ToString(CultureInfo.InvariantCulture));
      // Each tick step follows the same rule, and only the steps that are set reach the markup.
      builder.AddAttribute(8, "major", Major?.ToString(CultureInfo.InvariantCulture));
      builder.AddAttribute(9, "middle", Middle?.ToString(CultureInfo.InvariantCulture));
      builder.AddAttribute(10, "minor", Minor?.ToString(CultureInfo.InvariantCulture));
      // ShowLabels is sent as the "label" attribute.
      builder.AddAttribute(11, "label", ShowLabels);
      builder.AddAttribute(12, "flat", Flat);
      // Passed through unchanged, and the element interprets it.
      builder.AddAttribute(13, "format", Format);
      builder.AddContent(14, ChildContent);
      builder.CloseElement();
   }

   #endregion

}
