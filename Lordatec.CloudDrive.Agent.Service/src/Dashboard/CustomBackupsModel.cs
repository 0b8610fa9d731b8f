/*
 * Keeps the dashboard's list of custom backup models in step with state and events from the
 * service, and turns user actions (add, edit, delete, synchronize, restore) into requests sent
 * through the request sender. Incoming events look up the matching entry by Uid and forward to it.
 * Most of them do nothing when the Uid is unknown. The configuration wizard and the restore dialog
 * live in nullable properties that are set to open them and cleared to close them, with
 * NotifyChanges after each change. The instance also answers the wizard's name and source-path
 * validation.
 */
using System.Collections.ObjectModel;
using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.DataPathValidation;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework;
using Lordatec.Framework.Common.FileAccess;
using Lordatec.Framework.Common.Logging;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Dialogs;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Dashboard;

public sealed class CustomBackupsModel :
    DataModel,
    EditBackupNameModel.IValidateBackupName,
    IValidateSourcePath
{
    /// <summary>
    /// Invoked on every VistaSoft path check, so each validation sees the current list rather than
    /// one captured at construction.
    /// </summary>
    private readonly Func<List<string>> _getVistaSoftPaths;
    private readonly ISendRequest _sender;
    private readonly ILogger _logger;

    public ObservableCollection<CustomBackupModel> Backups { get; } = [];

    public CustomBackupsModel(Func<List<string>> getVistaSoftPaths,
        ISendRequest sender, ILogger logger)
    {
        _getVistaSoftPaths = getVistaSoftPaths;
        _sender = sender;
        _logger = logger;
        StartChangeTracking();
    }

    public ConfigureBackupModel? ConfigurationWizard { get; private set; }

    public SelectTargetPathModel? RestoreModel { get; private set; }

    /// <summary>
    /// Stays null until the view assigns ShowDialog; DeleteBackup dereferences it, so the view must
    /// set it before that call.
    /// </summary>
    private IShowDialogs _showDialog = null!;

    public IShowDialogs ShowDialog
    {
        private get => _showDialog;
        set
        {
            _showDialog = value;
            // The backups loaded before the view hands the dialogs on are rebuilt with them.
            for (int i = 0; i < Backups.Count; i++)
                Backups[i] = CustomBackupModel.UpdateInfo(Backups[i].Info, Backups[i], this, _sender, value);
        }
    }

    /// <summary>
    /// Reconciles the list with a full snapshot. Example: entries A and B plus states B' and C
    /// remove A, replace B only if its Info differs, and append C. Removal runs first so the later
    /// index lookups only see surviving entries.
    /// </summary>
    public void Update(IList<CustomBackupState> newStates)
    {
        // Remove deleted backups
        Backups.RemoveAll(b => newStates.All(state =>
            state.Uid != b.Uid));

        foreach (CustomBackupState state in newStates)
        {
            // Find or add entry
            int backupIndex = Backups.IndexOf(b => b.Uid == state.Uid);
            CustomBackupModel? backup = backupIndex >= 0
                ? Backups[backupIndex]
                : null;
            if (backup == null)
            {
                Backups.Add(new CustomBackupModel(state, this,
                    _sender, ShowDialog));
            }
            else if (!Equals(state.Info, backup.Info))
            {
                // Entries whose Info is unchanged keep the same instance; only changed ones are
                // swapped by index, which raises a replace notification on the collection.
                Backups[backupIndex] = CustomBackupModel
                    .UpdateInfo(state.Info, backup, this, _sender, ShowDialog);
            }
        }

        NotifyChanges();
    }
    public void ConfigureNewBackup()
    {
        // This instance is passed twice, as the name validator and the source-path validator.
        ConfigurationWizard = ConfigureBackupModel.ForAdd(AddBackup, CloseWizard, this, this);
        NotifyChanges();
    }

    public void ConfigureBackup(CustomBackupModel backup)
    {
        ConfigurationWizard = ConfigureBackupModel.ForUpdate(backup.Info, UpdateBackup, CloseWizard, this, this);
        NotifyChanges();
    }

    public async Task RestoreBackup(CustomBackupModel backup)
    {
        Check.Argument(backup.CanRestore, "Cannot restore the backup");
        RestoreModel = new SelectTargetPathModel(backup.Info, this,
            CloseRestoreDialog, StartRestore, _logger);
        NotifyChanges();

        // Returns to the caller after the dialog is published, before the stats request runs.
        await Task.Yield();
        await RestoreModel.InitializeBackupStats(b =>
            _sender.Send(new GetCustomBackupStats.Request { Backup = b }));
    }

    public void SetRestoreStatus(CustomRestoreStatus restoreStatus)
    {
        GetBackup(restoreStatus.BackupUid)
            ?.SetRestoreStatus(restoreStatus);
        NotifyChanges();
    }

    /// <summary>
    /// The list is not changed here. The wizard closes only after Send completes, so an exception
    /// from Send leaves it open.
    /// </summary>
    private async Task AddBackup(string backupName, string sourcePath,
        string? excludeFilters, TimeOnly scheduledTime)
    {
        await _sender.Send(new AddBackup.Request(backupName, sourcePath,
            excludeFilters, scheduledTime));
        CloseWizard();
    }

    /// <summary>
    /// The with expression keeps Uid and every other field of the original info and replaces only
    /// the four edited values.
    /// </summary>
    private async Task UpdateBackup(CustomBackupInfo customBackup,
        string backupName, string sourcePath,
        string? excludeFilters, TimeOnly scheduledTime)
    {
        // ReSharper disable WithExpressionModifiesAllMembers
        CustomBackupInfo info = customBackup with
        {
            Name = backupName,
            SourcePath = sourcePath,
            ExcludeFilters = excludeFilters,
            ScheduledTime = scheduledTime
        };
        // ReSharper restore WithExpressionModifiesAllMembers
        await _sender.Send(new UpdateBackup.Request(info));
        CloseWizard();
    }

    public async Task DeleteBackup(CustomBackupModel backup)
    {
        Check.Property(backup.CanDelete, nameof(backup.CanDelete));
        bool confirm = await ShowDialog.Confirm(true,
            Nls["Delete third-party backup"],
            Nls["ATTENTION: If you confirm, all your backups for this folder will be permanently deleted in Cloud Drive and it will no longer be possible for Dürr Dental to restore them"],
            Nls["Delete"], Nls["Cancel"],
            Nls["Deleting configuration and backups..."],
            Nls["Your folder data will also no longer be backed up to the cloud."],
            optionLabel: Nls["Backups for the folder will be irrevocably deleted in the cloud"],
            severity: DialogSeverity.Error);
        // A declined confirmation sends nothing. The entry is not removed locally either way.
        if (confirm)
        {
            await _sender.Send(new DeleteBackup.Request { Backup = backup.Info });
        }
    }

    public void OnBackupAdded(CustomBackupInfo newInfo)
    {
        bool exists = Backups.Any(b => b.Uid == newInfo.Uid);
        // Unlike Update, this throws when the Uid is already listed instead of replacing the
        // entry.
        Check.State(!exists, "backup to be added already exists");

        Backups.Add(new CustomBackupModel(newInfo, this, _sender, ShowDialog));
    }

    public void OnBackupUpdated(CustomBackupInfo newInfo,
        Guid? oldBackupUid = null)
    {
        // oldBackupUid lets an event replace an entry whose Uid changed: the lookup uses the old
        // Uid, and the new info brings the new one. A missing entry is ignored.
        Guid backupUid = oldBackupUid ?? newInfo.Uid;
        int index = Backups.IndexOf(b => b.Uid == backupUid);
        if (index >= 0)
        {
            Backups[index] = CustomBackupModel
                .UpdateInfo(newInfo, Backups[index], this, _sender, ShowDialog);
        }
    }

    public void UpdateSynchronizationProgress(Guid backupUid,
        SynchronizationProgress? state)
    {
        GetBackup(backupUid)?.UpdateSynchronizationProgress(state);
    }

    public async Task SynchronizeBackup(CustomBackupModel backup)
    {
        Check.Property(backup.CanSynchronize, nameof(backup.CanSynchronize));
        // Marked as started locally before the request, so the UI shows progress without waiting
        // for the service.
        backup.UpdateSynchronizationProgress(SynchronizationProgress.Started);
        await _sender.Send(new StartSynchronization.Request(backup.Info));
    }

    private async Task StartRestore(CustomBackupInfo backup,
        string targetPath, string backupPath)
    {
        Check.ArgumentNotNull(backup);
        // The dialog closes before the request is sent, so it is already gone if Send throws.
        CloseRestoreDialog();
        await _sender.Send(new RestoreBackup.Request { Backup = backup, TargetPath = targetPath, BackupPath = backupPath });
    }

    public async Task CompleteRestore(CustomBackupModel restored)
    {
        Check.State(restored.RestoreStatus?.IsFinished ?? false, "Backup must be finished");
        await _sender.Send(new CompleteRestore.Request { BackupUid = restored.Uid });
    }

    public void OnRestoreCompletedOrCanceled(Guid backupUid)
    {
        CustomBackupModel? backup = GetBackup(backupUid);
        // A Uid with no entry also fails this check, which is why the next line can use backup!
        // without a null test.
        Check.State(backup?.RestoreStatus?.IsFinished == true ||
                    backup?.RestoreStatus?.IsCanceled == true,
            "Backup must be finished or canceled");
        backup!.SetRestoreStatus(null);
    }

    private void CloseRestoreDialog()
    {
        RestoreModel = null;
        NotifyChanges();
    }

    private void CloseWizard()
    {
        ConfigurationWizard = null;
        NotifyChanges();
    }

    /// <summary>
    /// Compares against every listed backup using AreEqualBackupNames, not plain string equality.
    /// </summary>
    bool EditBackupNameModel.IValidateBackupName.IsUniqueBackupName(string backupName) =>
        Backups.All(b => !EditBackupNameModel.AreEqualBackupNames(b.Name, backupName));

    /// <summary>
    /// The backup with backupUid is skipped so an edited backup does not clash with its own path.
    /// For a new backup the Uid is null and nothing is skipped. Example: an existing C:\Data
    /// clashes with C:\Data\X in either direction.
    /// </summary>
    bool IValidateSourcePath.IntersectsAnotherCustomFolderPath(string sourcePath, Guid? backupUid) =>
        Backups.Where(b => b.Uid != backupUid).Select(b => b.SourcePath)
            .Any(p => IntersectsPath(p, sourcePath));

    /// <summary>
    /// Tests vsPath.IsSubPathOf(sourcePath) and equality only, not the reverse sub-path direction
    /// that IntersectsPath checks.
    /// </summary>
    bool IValidateSourcePath.IntersectsVistaSoftPath(string sourcePath)
    {
        List<string> vistaSoftPaths = _getVistaSoftPaths();
        return vistaSoftPaths.Any(vsPath =>
            vsPath.IsSubPathOf(sourcePath) || sourcePath.IsSamePath(vsPath));
    }

    /// <summary>
    /// Symmetric: true when either path is a sub-path of the other.
    /// </summary>
    private static bool IntersectsPath(string path, string otherPath) =>
        path.IsSubPathOf(otherPath) || otherPath.IsSubPathOf(path);

    public void ResetLastFailedStatus(Guid backupUid)
    {
        GetBackup(backupUid)?.SetLastFailure(null);
    }

    public void SetLastFailedStatus(SynchronizationFailure status)
    {
        GetBackup(status.BackupUid)?.SetLastFailure(status);
    }

    public void OnBackupCheckStarted(Guid backupUid)
    {
        GetBackup(backupUid)?.OnCheckStarted();
    }

    public void OnBackupCheckFinished(Guid backupUid, bool isCorrupted)
    {
        GetBackup(backupUid)?.OnCheckFinished(isCorrupted);
    }

    /// <summary>
    /// Returns the first entry with the Uid, or null, which the ?. calls in the handlers above turn
    /// into a no-op.
    /// </summary>
    private CustomBackupModel? GetBackup(Guid backupUid) =>
        Backups.FirstOrDefault(b => b.Uid == backupUid);
}
