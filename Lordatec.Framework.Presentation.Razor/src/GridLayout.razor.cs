/*
 * Renders a div laid out as a CSS grid with Columns equal-width columns, carrying the shared id,
 * classes, styles and extra attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class GridLayout : RazorComponent
{

   #region Properties

   [Parameter]
   public ushort Columns { get; set; } = 1;

   /// <summary>
   /// minmax(0,1fr) lets columns shrink below their content width so they stay equal, and Columns 3
   /// yields repeat(3, minmax(0,1fr)).
   /// </summary>
   private string GridStyle => $"display: grid; grid-template-columns: repeat({Columns}, minmax(0,1fr)); ";

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "div");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", "dd-grid-layout " + AdditionalClasses);
      // The grid style comes first so later declarations in AdditionalStyles can override it.
      builder.AddAttribute(4, "style", GridStyle + AdditionalStyles);
      builder.AddContent(5, ChildContent);
      builder.CloseElement();
   }

   #endregion

}
