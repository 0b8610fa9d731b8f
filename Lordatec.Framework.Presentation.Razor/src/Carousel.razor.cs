/*
 * Acts as the parent of a carousel and gives each page an index when it registers. It tracks the
 * current index and steps through pages in a loop. Each step reports the new index through
 * CurrentPageIndexChanged.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

public partial class Carousel : RazorComponent
{
   private int _currentPageIndex;
   private int _pageCount;

   [Parameter]
   public int CurrentPageIndex
   {
      get => _currentPageIndex;
      set
      {
         _currentPageIndex = value;
         StateHasChanged();
      }
   }

   [Parameter]
   public EventCallback<int> CurrentPageIndexChanged { get; set; }

   /// <summary>
   /// Indices are handed out in call order starting at 0, so the first page gets 0 and the second
   /// gets 1.
   /// </summary>
   public int RegisterPage()
   {
      int result = _pageCount;
      _pageCount++;
      StateHasChanged();
      return result;
   }

   public bool IsPageActive(int pageIndex) => pageIndex == CurrentPageIndex;

   private async Task NextPage()
   {
      // Without this check, the modulo below would divide by zero.
      if(_pageCount == 0)
      {
         return;
      }

      // Wraps around at the end: with 3 pages, index 2 becomes 3 % 3 = 0.
      CurrentPageIndex = (CurrentPageIndex + 1) % _pageCount;
      await CurrentPageIndexChanged.InvokeAsync(CurrentPageIndex);
   }

   private async Task PreviousPage()
   {
      if(_pageCount == 0)
      {
         return;
      }

      // Adding _pageCount keeps the operand non-negative: with 3 pages, index 0 becomes (0 - 1 +
      // 3) % 3 = 2.
      CurrentPageIndex = (CurrentPageIndex - 1 + _pageCount) % _pageCount;
      await CurrentPageIndexChanged.InvokeAsync(CurrentPageIndex);
   }
}
