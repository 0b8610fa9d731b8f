/*
 * Backs the wizard page that picks a restore target directory. Create builds the model, fetches
 * backup statistics through MediatR, and then checks the source path as the initial choice. Each
 * change of SelectedDirectory reruns a chain of path rules and keeps the first failure in _error.
 * The validation interceptor adds that error to the attribute errors for SelectedDirectory.
 * EnsureSelectedDirectory creates the folder and, if that fails, reports the failure the same way.
 */
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.Framework;
using Lordatec.Framework.Common.FileAccess;
using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Validation;
using MediatR;
using Lordatec.CloudDrive.Agent.Service.OS.FileSystem;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Wizard;

public sealed class SelectTargetDirectoryModel : EditModel, IRestoreWizardPageModel, IInterceptValidation
{
   /// <summary>
   /// The constructor is private so that no model exists before its statistics and first directory
   /// check are done.
   /// </summary>
   public static async Task<SelectTargetDirectoryModel> Create(string sourceDirectoryPath, ISender sender,  Action<string>? ensureDirectory = null)
   {
      var model = new SelectTargetDirectoryModel(sourceDirectoryPath, ensureDirectory);
      await model.Initialize(sender);
      return model;
   }

   public ViewAction FocusDirectoryField { get; } = new();

   private SelectTargetDirectoryModel(string sourceDirectoryPath, Action<string>? ensureDirectory = null)
   {
      _sourceDirectoryPath = sourceDirectoryPath;
      // The default only creates the directory when it does not already exist, and callers can
      // pass their own action.
      _ensureDirectory = ensureDirectory ?? (s =>
      {
         if (!FileSystemHelper.SafeDirectoryExists(s))
         {
            FileSystemHelper.EnsureDirectory(s);
         }
      });

      Title = Nls["Select target directory"];

      StartChangeTracking();
   }
  
   public string Title { get; }

   [IsRequired]
   [MaxLength(106)]
   [IsValidDirectoryPath]
   public string? SelectedDirectory
   {
      get => _selectedDirectory;
      set
      {
         _selectedDirectory = value;

         SelectedDirectoryChanged();
      }
   }

   /// <summary>
   /// Returns false instead of throwing when creation fails, after showing the error and focusing
   /// the path field.
   /// </summary>
   public async Task<bool> EnsureSelectedDirectory()
   {
      Check.State(SelectedDirectory != null, "Selected directory is needed");
      
      try
      {
         _ensureDirectory!(SelectedDirectory!);
      }
      catch
      {
         _error = new ErrorDescription(string.Empty, MarkForNls.Nls["Could not create this directory."]);
         NotifyChanges();
         FocusDirectoryField.Invoke();
         await Task.Delay(10);
         return false;
      }

      return true;
   }

   private void SelectedDirectoryChanged()
   {
      // This is cleared first so that a message from an earlier path does not stay attached to the
      // new one.
      _error = null;

      var logicalDrive = DriveHelper.GetPathDrive(_selectedDirectory);

      AvailableDiskSpace = logicalDrive?.AvailableFreeSpace;

      // When the attribute rules already fail, none of the checks below run and _error stays null.
      if (GetValidationErrors().Any(e => e.MemberNames.Contains(nameof(SelectedDirectory))))
      {
         NotifyChanges();
         return;
      }

      if (logicalDrive?.DriveType != DriveType.Fixed)
      {
         // An unresolved drive also lands here, because a null DriveType is not Fixed.
         _error = new ErrorDescription(string.Empty, MarkForNls.Nls["Path must belong to a fixed drive"]);
      }
      else if (_selectedDirectory!.IsSubPathOf(_sourceDirectoryPath))
      {
         _error = new ErrorDescription(string.Empty, MarkForNls.Nls["Path must be outside of the current database path"]);
      }
      else if (_selectedDirectory != null && !FileSystemHelper.SafeIsDirectoryEmpty(_selectedDirectory))
      {
         _error = new ErrorDescription(string.Empty, MarkForNls.Nls["Existing path must be empty"]);
      }
      else if (NeededDiskSpace + 1 * 1024 * 1024 * 1024 >= AvailableDiskSpace)
      {
         // A 1 GiB margin is required: needing 2 GiB with 3 GiB free fails, because 3 >= 3. When
         // either value is null the comparison is false, so this rule does not fire.
         _error = new ErrorDescription(string.Empty, MarkForNls.Nls["There is not enough free space available on the drive '{0}'"], logicalDrive!.Name);
      }
      else if (_selectedDirectory != null && _selectedDirectory.ToLowerInvariant().Contains("backup"))
      {
         _error = new ErrorDescription(string.Empty, MarkForNls.Nls["The term 'backup' is not allowed within the path"]);
      }

      // Only the first failing rule in the chain is kept, in the order drive, location, emptiness,
      // space and name.
      NotifyChanges();
   }

   [IgnoreChanges]
   public long? AvailableDiskSpace { get; private set; }

   [IgnoreChanges]
   public long? NeededDiskSpace { get; private set; }

   [IgnoreChanges]
   public int? NumberOfFiles { get; private set; }
   
   [IgnoreChanges]
   public int? NumberOfCorruptedFiles { get; private set; }

   /// <summary>
   /// A null count compares as false, so there is no warning before the statistics arrive.
   /// </summary>
   public bool HasWarning => NumberOfCorruptedFiles > 0;

   public string GetWarning()
   {
      if (!HasWarning)
      {
         return string.Empty;
      }

      return NumberOfCorruptedFiles > 1
         ? Nls["{0} files are corrupt. Please, consult the support.", NumberOfCorruptedFiles!]
         : Nls["1 file is corrupt. Please, consult the support."];
   }

   public bool IsUpdating
   {
      get => _isUpdating;
      private set
      {
         _isUpdating = value;
         NotifyChanges();
      }
   }

   /// <summary>
   /// Statistics must load before the directory check, because the free-space rule reads
   /// NeededDiskSpace.
   /// </summary>
   private async Task Initialize(ISender sender)
   {
      _sender = sender;

      IsUpdating = true;
      try
      {
         await UpdateStats();
         // Writing the field avoids the setter, so the check runs once, within the update.
         _selectedDirectory = _sourceDirectoryPath;
         SelectedDirectoryChanged();
      }
      finally
      {
         IsUpdating = false;
      }
   }

   private async Task UpdateStats()
   {
      Check.State(_sender != null, "_sender != null");

      var backupStats = await _sender!.Send(new GetBackupStatsRequest());

      NeededDiskSpace = backupStats.VistaSoftUsedBytes;
      NumberOfFiles = backupStats.VistaSoftFileCount;
      NumberOfCorruptedFiles = backupStats.NumberOfCorruptedFiles;

      NotifyChanges();
   }

   void IInterceptValidation.Intercept(ValidationInvocation invocation)
   {
      // The custom error is added after the attribute validation, and it is filed under
      // SelectedDirectory so that it appears on that field.
      invocation.Proceed();
      if (_error != null)
      {
         invocation.Errors.Add(new ValidationError(_error, ["SelectedDirectory"]));
      }
   }

   private readonly string _sourceDirectoryPath;
   private readonly Action<string> _ensureDirectory;

   private ErrorDescription? _error;
   private string? _selectedDirectory;
   private ISender? _sender;
   private bool _isUpdating;
}
