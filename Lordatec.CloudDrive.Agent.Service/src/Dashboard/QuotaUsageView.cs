using System.Globalization;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.Dashboard;

/// <summary>
/// A bar of the used quota: the scale shows the warning band from WarningLimit and the error band
/// from ErrorLimit (percent), the indicator the used percentage in the color of its state.
/// </summary>
public class QuotaUsageView : RazorComponent
{
   [Parameter]
   public double PercentageUsed { get; set; }

   [Parameter]
   public string DoseIndicatorColor { get; set; } = "currentColor";

   [Parameter]
   public int WarningLimit { get; set; }

   [Parameter]
   public string WarningColor { get; set; } = "orange";

   [Parameter]
   public int ErrorLimit { get; set; }

   [Parameter]
   public string ErrorColor { get; set; } = "red";

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      // Over 100 % (or no quota at all) the indicator fills the bar.
      var used = double.IsNaN(PercentageUsed) ? 100 : Math.Clamp(PercentageUsed, 0, 100);

      builder.OpenElement(0, "div");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", "quota-usage " + AdditionalClasses);
      builder.AddAttribute(4, "style", "position: relative; width: 200px; height: 12px; border: 1px solid #888; " + AdditionalStyles);
      builder.AddAttribute(5, "title", Format(used) + " %");
      AddBand(builder, 6, WarningLimit, ErrorLimit, WarningColor, "3px");
      AddBand(builder, 9, ErrorLimit, 100, ErrorColor, "3px");
      AddBand(builder, 12, 0, used, DoseIndicatorColor, "100%");
      builder.CloseElement();
   }

   private static void AddBand(RenderTreeBuilder builder, int sequence, double from, double to, string color, string height)
   {
      builder.OpenElement(sequence, "div");
      builder.AddAttribute(sequence + 1, "style",
         $"position: absolute; bottom: 0; left: {Format(from)}%; width: {Format(Math.Max(to - from, 0))}%; height: {height}; background: {color};");
      builder.CloseElement();
   }

   private static string Format(double value) => value.ToString("0.#", CultureInfo.InvariantCulture);
}
