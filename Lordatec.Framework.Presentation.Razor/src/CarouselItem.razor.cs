/*
 * Registers with the cascading Carousel to get its page index, and hides itself unless that index
 * is the active one.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

public partial class CarouselItem : RazorComponent
{
   [CascadingParameter]
   public Carousel? Carousel { get; set; }

   /// <summary>
   /// Stays -1 when there is no Carousel, so GetStyle hides the item.
   /// </summary>
   private int _pageIndex = -1;

   protected override void OnInitialized()
   {
      _pageIndex = Carousel?.RegisterPage() ?? -1;
      base.OnInitialized();
   }

   private string GetStyle() =>
      (Carousel?.IsPageActive(_pageIndex) ?? false)
         ? string.Empty
         : "display: none;";
}
