/*
 * Steps a restore wizard through a growing list of page models. Next asks the current page to
 * handle its input, then moves to the page that page chose, or to the following one, and can clear
 * the history first. Back moves one page earlier. CurrentPage listens only to the current page's
 * ModelChanged, so IsPageValid always reflects the page on screen.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Lordatec.Framework;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Razor;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

public sealed partial class RestoreWizardModel : Model, INotifyPropertyChanged
{
   /// <summary>
   /// The page history, indexed by Back, HasPreviousPage and HasNextPage, and appended to by each
   /// successful Next.
   /// </summary>
   private readonly Collection<IRestoreWizardPageModel> _pages;

   public RestoreWizardModel(Collection<IRestoreWizardPageModel> pages)
   {
      _pages = pages;

      Title = Nls["Restore data"];

      StartChangeTracking();
   }
 
   public string Title { get; }

   [ChangesMerge]
   public IRestoreWizardPageModel? CurrentPage
   {
      get;
      // The listener moves from the old page to the new one, so changes on pages left behind no
      // longer re-validate, and each switch validates the new page at once.
      private set
      {
         if (field == value)
         {
            return;
         }

         field?.ModelChanged.RemoveActionListener(OnModelChanged);
         field = value;
         field?.ModelChanged.AddActionListener(OnModelChanged);

         NotifyChanges();

         UpdateIsPageValid();
      }
   }

   private void OnModelChanged() => UpdateIsPageValid();
   
   public bool HasPreviousPage => CurrentPage != null && _pages.IndexOf(CurrentPage) > 0;

   public void Back()
   {
      // Callers should check HasPreviousPage first, because at index 0 this reads index -1.
      var index = _pages.IndexOf(CurrentPage!);
      CurrentPage = _pages[index - 1];
   }

   public bool HasNextPage => CurrentPage != null && _pages.IndexOf(CurrentPage!) < _pages.Count - 1;

   public async Task Next()
   {
      // IsPageValid starts false and is only recomputed when a page is set, so Next does nothing
      // until a current page exists.
      if (!IsPageValid)
      {
         return;
      }

      var response = await CurrentPage?.HandleValid()!;

      if (response.IsAborted)
      {
         Cancel();
         return;
      }

      var index = _pages.IndexOf(CurrentPage!);

      // With pages [A, B] and A current, a response without NextPageModel yields B.
      var nextPage = response.NextPageModel ?? _pages[index + 1];

      // Removing while Count > 0 drops every page in the history, so after the Add the new page
      // is the first one.
      if (response.RemovePreviousPages)
      {
         while (_pages.Count > 0)
         {
            _pages.RemoveAt(_pages.Count - 1);
         }
      }

      _pages.Add(nextPage);

      CurrentPage = nextPage;
   }

   public bool IsPageValid
   {
      get;
      private set
      {
         if (field == value)
         {
            return;
         }

         field = value;
         NotifyChanges();
      }
   }

   private void UpdateIsPageValid()
   {
      // No current page, a null validation result or a result without HasError all count as valid.
      IsPageValid = CurrentPage?.Validate() is null or { HasError : false };
   }
}
