/*
 * Runs a four-page wizard for adding or editing a backup: name, source path, exclude filters and
 * scheduled time, each an IPage sub-model registered through SubscribeChanged. A page index drives
 * navigation, and any page that implements INormalizable is normalized before it is left. Leaving
 * the source-path page first awaits an asynchronous path check, which can keep the wizard on that
 * page; on success the chosen path is handed to the filters page. Save gathers values from all
 * four pages and passes them to the injected callback, with ProcessingText set for the whole call.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public sealed class ConfigureBackupModel : DataModel
{
   private static readonly TimeOnly DefaultTime = new(0, 0);

   private readonly Action _cancel;

   private readonly CustomBackupInfo _backup;

   private readonly Func<CustomBackupInfo, string, string, string, TimeOnly, Task> _save;

   private readonly IPage[] _pages;

   private readonly EditBackupNameModel _editBackupName;

   private readonly SelectSourcePathModel _selectSourcePath;

   private readonly FileFiltersModel _fileFilters;

   private readonly EditScheduledTimeModel _editScheduledTime;

   private int _currentPageIndex;

   private string? _processingText;


   private ConfigureBackupModel(CustomBackupInfo backup,
                                Func<CustomBackupInfo, string, string, string, TimeOnly, Task> save, Action cancel,
                                EditBackupNameModel.IValidateBackupName backupNameValidator,
                                DataPathValidation.IValidateSourcePath sourcePathValidator)
   {
      _backup = backup;
      _save = save;
      _cancel = cancel;

      _editBackupName = new EditBackupNameModel(backup?.Name, backupNameValidator);
      SubscribeChanged(_editBackupName);

      _selectSourcePath = new SelectSourcePathModel(backup, sourcePathValidator);
      SubscribeChanged(_selectSourcePath);

      // A new backup starts with an empty filter string and, below, a scheduled time of 00:00.
      _fileFilters = new FileFiltersModel(backup?.ExcludeFilters ?? string.Empty);
      SubscribeChanged(_fileFilters);

      _editScheduledTime = new EditScheduledTimeModel(backup?.ScheduledTime ?? DefaultTime);
      SubscribeChanged(_editScheduledTime);

      // The array order is the page order, so index 0 is the name page and index 3 is the time
      // page.
      _pages = [_editBackupName, _selectSourcePath, _fileFilters, _editScheduledTime];

      StartChangeTracking();
   }


   public static ConfigureBackupModel ForAdd(Func<string, string, string, TimeOnly, Task> add, Action cancel,
                                             EditBackupNameModel.IValidateBackupName backupNameValidator,
                                             DataPathValidation.IValidateSourcePath sourcePathValidator)
   {
      // A null backup makes IsNewBackup true, and the wrapper drops the backup argument so the add
      // callback receives only the entered values.
      return new ConfigureBackupModel(backup: null!,
                                      save: (_, name, path, filters, time) => add(name, path, filters, time),
                                      cancel, backupNameValidator, sourcePathValidator);
   }


   public static ConfigureBackupModel ForUpdate(CustomBackupInfo backup,
                                                Func<CustomBackupInfo,
                                                   string, string, string, TimeOnly, Task> update, Action cancel,
                                                EditBackupNameModel.IValidateBackupName backupNameValidator,
                                                DataPathValidation.IValidateSourcePath sourcePathValidator)
   {
      return new ConfigureBackupModel(backup, update, cancel, backupNameValidator, sourcePathValidator);
   }


   public IPage CurrentPage => _pages[_currentPageIndex];


   public bool HasPreviousPage => _currentPageIndex > 0;


   public bool HasNextPage => _currentPageIndex < _pages.Length - 1;


   /// <summary>
   /// Only the current page's validity counts here, so other pages are not re-checked before moving
   /// on.
   /// </summary>
   public bool CanProceed => CurrentPage.IsValid && !IsProcessing;


   /// <summary>
   /// Saving also needs at least one page to report a change, so an edit that changes nothing
   /// cannot be saved.
   /// </summary>
   public bool CanSave => CanProceed && HasChanges;


   public string? ProcessingText
   {
      get => _processingText;
      private set
      {
         _processingText = value;
         NotifyChanges();
      }
   }


   /// <summary>
   /// ProcessingText is non-null only during the path check in Next and during Save, which blocks
   /// Cancel and CanProceed for that time.
   /// </summary>
   public bool IsProcessing => ProcessingText is not null;


   public bool IsNewBackup => _backup is null;


   private bool HasChanges => _pages.Any(page => page.IsChanged);


   public bool IsProceedingRecommended => CurrentPage.IsProceedingRecommended;


   public void Cancel()
   {
      if (IsProcessing)
         return;

      _cancel();
   }


   public void Back()
   {
      Check.Property(HasPreviousPage, nameof(HasPreviousPage));

      (CurrentPage as INormalizable)?.NormalizeData();

      _currentPageIndex--;
      NotifyChanges();
   }


   public async Task Next()
   {
      Check.Property(HasNextPage, nameof(HasNextPage));
      Check.Property(CanProceed, nameof(CanProceed));

      (CurrentPage as INormalizable)?.NormalizeData();

      // The check reports progress through the callback; its text is localized with Nls, and null
      // clears ProcessingText again.
      if (CurrentPage == _selectSourcePath)
      {
         var pathIsOk = await _selectSourcePath.CheckCanProceed(
             text => ProcessingText = text is not null ? Nls[text] : null);
         // On a failed check the index stays put, so the user remains on the source-path page.
         if (!pathIsOk)
            return;

         _fileFilters.InitializeSourcePath(_selectSourcePath.SourcePath);
      }

      _currentPageIndex++;

      NotifyChanges();
   }


   public async Task Save()
   {
      Check.Property(CanSave, nameof(CanSave));

      (CurrentPage as INormalizable)?.NormalizeData();

      // Validity is checked again because normalization may have changed the page's data.
      if (!CurrentPage.IsValid)
         return;

      ProcessingText = IsNewBackup
                          ? Nls["Creating third-party backup..."]
                          : Nls["Changing third-party backup settings..."];
      try
      {
         await _save(_backup, _editBackupName.Name, _selectSourcePath.SourcePath, _fileFilters.GetExcludeFilters(),
                     _editScheduledTime.GetScheduledTime());
      }
      finally
      {
         // The finally block clears the processing state even when the save callback throws, so
         // the wizard becomes usable again.
         ProcessingText = null;
      }
   }


   public interface INormalizable
   {
      void NormalizeData();
   }


   public interface IPage : INotifyPropertyChanged, IValidatable, ITrackChanges
   {
      /// <summary>
      /// The default member returns true, and a page may provide its own value instead.
      /// </summary>
      public bool IsProceedingRecommended => true;
   }
}
