/*
 * Edit model of the dialog that picks where a third-party backup is restored. It starts from the
 * backup's source path, revalidates on construction and on every edit, and adds its own path error
 * to the framework's results through IInterceptValidation. InitializeBackupStats supplies the
 * needed space and file count. StartRestore then creates the target directory, revalidates with
 * UNC checks and, only if valid, passes backup, target path and backup path to the restore
 * callback.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Lordatec.CloudDrive.Agent.Service.OS;
using Lordatec.CloudDrive.Agent.Service.OS.FileSystem;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.FileAccess;
using Lordatec.Framework.Common.Logging;
using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Validation;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public sealed class SelectTargetPathModel : EditModel, IInterceptValidation
{
   private readonly Action _onCancel;
   private readonly Func<CustomBackupInfo, string, string, Task> _startRestore;
   private readonly ILogger _logger;
   private readonly Action<string> _ensureDirectory;
   private readonly CustomBackupInfo _backup;
   private readonly DataPathValidation.IValidateSourcePath _validator;
   private string _targetPath;
   private ErrorDescription _error;
   private string _backupPath;

   public ViewAction FocusTargetPath { get; } = new();

   public bool Initializing { get; private set; } = true;

   public SelectTargetPathModel(CustomBackupInfo backup, DataPathValidation.IValidateSourcePath validator, Action onCancel, Func<CustomBackupInfo, string, string, Task> startRestore,
      ILogger logger, Action<string> ensureDirectory = null)
   {
      _onCancel = onCancel;
      _startRestore = startRestore;
      _logger = logger;
      // The default action creates the directory only when it does not already exist.
      _ensureDirectory = ensureDirectory ?? (s =>
      {
         if( FileSystemHelper.SafeDirectoryExists(s) )
            return;
         FileSystemHelper.EnsureDirectory(s);
      });
      _backup = backup;
      _validator = validator;
      _targetPath = backup.SourcePath;

      // Construction validates with the UNC checks; edits through TargetPath skip them, so a share
      // is not probed while typing.
      ValidatePath(true);
      StartChangeTracking();
   }

   [IsRequired, IsValidDirectoryPath]
   public string TargetPath
   {
      get => _targetPath;
      set
      {
         _targetPath = value;
         ValidatePath(false);
         NotifyChanges();
      }
   }

   [IgnoreChanges]
   public long? AvailableDiskSpace { get; private set; }

   [IgnoreChanges]
   public long? NeededDiskSpace { get; private set; }

   [IgnoreChanges]
   public long? NumberOfFiles { get; private set; }

   [MemberNotNullWhen(true, nameof(_backup), nameof(_targetPath), nameof(_backupPath))]
   public bool CanRestore => _backup != null && _targetPath != null && _backupPath != null && NumberOfFiles > 0 && IsValid;

   public bool AccessingTargetPath { get; private set; }

   public void Cancel() => _onCancel();

   /// <summary>
   /// Initializing is cleared and a change is raised even when fetching stats throws, so the view
   /// drops its spinners; the exception still reaches the caller. Path validation is not rerun
   /// here, so the space comparison against NeededDiskSpace applies from the next ValidatePath call
   /// on.
   /// </summary>
   public async Task InitializeBackupStats(Func<CustomBackupInfo, Task<CustomBackupStatsInfo>> getBackupStats)
   {
      try
      {
         var stats = await getBackupStats(_backup);
         _backupPath = stats.Path;
         NeededDiskSpace = stats.UsedBytes;
         NumberOfFiles = stats.FileCount;
      }
      finally
      {
         Initializing = false;
         NotifyChanges();
      }
   }

   public async Task StartRestore()
   {
      Check.Property(CanRestore, nameof(CanRestore), null);

      if( !await EnsureSelectedDirectory() )
         return;

      await _startRestore(_backup, _targetPath, _backupPath);
   }

   private async Task<bool> EnsureSelectedDirectory()
   {
      // The busy flag is raised and Task.Yield returns to the caller before the blocking directory
      // work, giving the busy indicator a chance to render.
      AccessingTargetPath = true;
      NotifyChanges();

      await Task.Yield();
      try
      {
         _ensureDirectory(_targetPath);
         ValidatePath(true);
      }
      catch( Exception exception )
      {
         _logger.ErrorFormat(exception, "Error while accessing target path '{0}'", _targetPath);
         // Any access failure replaces the validation error with a generic message; the details go
         // only to the log.
         _error = new ErrorDescription(string.Empty, MarkForNls.Nls["Could not access this directory."]);
      }
      finally
      {
         AccessingTargetPath = false;
         NotifyChanges();
         await Task.Yield();
      }

      // On failure the path field is focused again so the user can correct it.
      if( IsValid )
         return true;

      await Task.Delay(10); // Ensures elements are visible again
      FocusTargetPath.Invoke();
      return false;
   }

   /// <summary>
   /// Resets the error and the available space, then stops at the first problem: attribute errors
   /// on TargetPath, DataPathValidation rules, a non-empty existing directory, or too little space.
   /// validateUncPath gates the calls that touch a UNC share.
   /// </summary>
   private void ValidatePath(bool validateUncPath)
   {
      _error = null;
      AvailableDiskSpace = null;

      if( GetValidationErrors().Any(e => e.MemberNames.Contains("TargetPath")) )
         return;

      string path = PathHelper.NormalizePath(_targetPath) ?? string.Empty;

      _error = DataPathValidation.ValidateDataPath(path, _validator, _backup.Uid, false, out var targetDrive);
      if( _error != null )
         return;

      bool isUncPath = DataPathValidation.IsUncPath(path);
      if( isUncPath )
      {
         // A UNC restore writes data into the TEMP folder, so the local drive holding the temp
         // path becomes the one checked for that space.
         targetDrive = DriveHelper.GetPathDrive(Path.GetTempPath());

         if( validateUncPath )
            AvailableDiskSpace = DriveHelper.GetFreeDiskSpace(path, _logger);
      }
      else
      {
         AvailableDiskSpace = targetDrive?.AvailableFreeSpace;
      }

      if( (!isUncPath || validateUncPath) && !FileSystemHelper.SafeIsDirectoryEmpty(_targetPath) )
      {
         _error = new ErrorDescription(string.Empty, MarkForNls.Nls["Existing path must be empty"]);
         return;
      }

      if( NeededDiskSpace != null )
      {
         if( isUncPath && targetDrive != null )
         {
            _ = targetDrive.AvailableFreeSpace; // NOSONAR
            // A 1 GiB margin is required. For 500 MiB needed, the sum is 1,598,029,824 bytes, and
            // free space equal to or below that fails.
            long? spaceNeeded = NeededDiskSpace + 1024L * 1024 * 1024;
            if( spaceNeeded >= targetDrive.AvailableFreeSpace )
            {
               _error = new ErrorDescription(string.Empty, MarkForNls.Nls["{0} MB free space are needed on drive '{1}' to write data into the TEMP folder, but only {2} MB are available."],
                  (uint)(NeededDiskSpace / (1024L * 1024)), targetDrive.Name.TrimEnd(Path.DirectorySeparatorChar), (uint)(targetDrive.AvailableFreeSpace / (1024L * 1024)));
               return;
            }
         }
         // The same margin applies against the target's own free space; for UNC paths that space
         // is only known when validateUncPath is true.
         if( AvailableDiskSpace != null )
         {
            long? spaceNeeded = NeededDiskSpace + 1024L * 1024 * 1024;
            if( spaceNeeded >= AvailableDiskSpace )
               _error = new ErrorDescription(string.Empty, MarkForNls.Nls["There is not enough free space available on the drive '{0}'"], Path.GetPathRoot(path));
         }

      }
   }

   /// <summary>
   /// Attribute validation runs first, then this model's path error is attached to the TargetPath
   /// member.
   /// </summary>
   void IInterceptValidation.Intercept(ValidationInvocation invocation)
   {
      invocation.Proceed();

      if( _error != null )
         invocation.Errors.Add(new ValidationError(_error, ["TargetPath"]));
   }
}
