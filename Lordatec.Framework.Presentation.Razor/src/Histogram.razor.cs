/*
 * Renders a dd-histogram element whose values are passed as one space-separated string, together
 * with the Lower and Upper bounds and the invert flag. OnParametersSet builds that string once per
 * parameter change, and BuildRenderTree only reads it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;

namespace Lordatec.Framework.Presentation.Razor;

public class Histogram : RazorComponent
{
   #region Fields

   /// <summary>
   /// Holds null when there are no values, so the values attribute is left out.
   /// </summary>
   private string? _stringValues;

   #endregion

   #region Properties

   [Parameter]
   public IReadOnlyList<double>? Values { get; set; }

   [Parameter]
   public bool Invert { get; set; }

   [Parameter]
   public double Lower { get; set; }

   [Parameter]
   public double Upper { get; set; }

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "dd-histogram");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", AdditionalClasses);
      builder.AddAttribute(4, "values", _stringValues);
      // Invariant culture keeps a dot separator whatever the server culture, so 0.5 never becomes
      // "0,5".
      builder.AddAttribute(5, "lower", Lower.ToString(CultureInfo.InvariantCulture));
      builder.AddAttribute(6, "upper", Upper.ToString(CultureInfo.InvariantCulture));
      builder.AddAttribute(7, "invert", Invert);
      builder.AddContent(8, ChildContent);
      builder.CloseElement();
   }

   protected override void OnParametersSet()
   {
      base.OnParametersSet();
      // Reset first so values from earlier parameters do not linger when Values becomes null or
      // empty.
      _stringValues = null;

      if(Values == null || Values.Count == 0)
      {
         return;
      }

      int count = Values.Count;
      string[] stringValues = new string[count];
      for(int i = 0; i < count; i++)
      {
         // "0.####" keeps at most four decimals and drops trailing zeros, so 1.23456 gives
         // "1.2346" and 2.0 gives "2".
         stringValues[i] = Values[i].ToString("0.####", CultureInfo.InvariantCulture);
      }

      // For example, [1, 2.5, 3.125] becomes "1 2.5 3.125".
      _stringValues = String.Join(" ", stringValues);
   }

   #endregion
}
