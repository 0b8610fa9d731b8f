/*
 * Drives the dashboard view: storage quota, upload progress and errors, integrity-check status,
 * setup hints and the state of each custom backup. On initialization, and again in OnVisible, it
 * pulls fresh state through the shared request sender (backup stats, setup status, current upload
 * info, integrity-check state, backup and restore states). After that it keeps itself current by
 * handling pushed notifications, which either patch fields directly or trigger a targeted reload.
 * The child models for upload, errors and custom backups are registered with SubscribeChanged.
 * NavigateHome is raised when a setup error or an outdated agent means the dashboard should be
 * left.
 */
using System.Runtime.CompilerServices;
using Lordatec.CloudDrive.Agent.Service.AutoUpdate;
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.CloudDrive.Agent.Service.Integrity;
using Lordatec.CloudDrive.Agent.Service.Restore.Wizard;
using Lordatec.CloudDrive.Agent.Service.Setup;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.CloudDrive.Common;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Microsoft.Extensions.Options;

namespace Lordatec.CloudDrive.Agent.Service.Dashboard;

public sealed class DashboardScreen : Screen,
    IObserveNotificationAsync<UploadCacheChangedNotification>,
    IObserveNotificationAsync<UploadPausedNotification>,
    IObserveNotificationAsync<VistaSoftConfigChangedNotification>,
    IObserveNotificationAsync<AgentOutdatedNotification>,
    IObserveNotificationAsync<IntegrityCheckStateChangedNotification>,
    IObserveNotification<QuotaReachedNotification>,
    IObserveNotification<SynchronizationProgressNotification>,
    IObserveNotification<CustomBackupAddedNotification>,
    IObserveNotification<CustomBackupUpdatedNotification>,
    IObserveNotificationAsync<CustomBackupDeletedNotification>,
    IObserveNotification<CustomBackupReinitializedNotification>,
    IObserveNotificationAsync<SynchronizationStartingNotification>,
    IObserveNotification<SynchronizationStartedNotification>,
    IObserveNotification<SynchronizationCompletedNotification>,
    IObserveNotificationAsync<SynchronizationFailedNotification>,
    IObserveNotificationAsync<SynchronizationMissingResetNotification>,
    IObserveNotification<CustomRestoreStatusNotification>,
    IObserveNotification<CustomBackupCheckStartedNotification>,
    IObserveNotification<CustomBackupCheckFinishedNotification>
{
    private readonly IOptions<LordatecPayOptions> _payOptions;
    private IntegrityCheckStateInfo? _integrityCheckState;
    private double _quotaGb;

    /// <summary>
    /// Bytes per GB (1024³). Byte counts are divided by it, e.g. 2147483648 used bytes gives
    /// QuotaUsedGb 2.0.
    /// </summary>
    private const double Gb = 1024 * 1024 * 1024;

    /// <summary>
    /// Percent thresholds read by QuotaFilledLevel.
    /// </summary>
    public const int QuotaFillStateHighLimit = 95;

    public const int QuotaFillStateMediumLimit = 85;

    public DashboardScreen(ISendRequest sender, IOptions<LordatecPayOptions> payOptions, IProvideVistaSoftInfo vsInfo, Common.Logging.ILogger<DashboardScreen> logger) : base(sender)
    {
        _payOptions = payOptions;
        
        // The directories are passed as a lambda, so vsInfo is queried each time the model invokes
        // it rather than once at construction.
        CustomBackups = new CustomBackupsModel( () => vsInfo.GetVistaSoftInfo().VistaSoftDirectories, sender, logger);
        SubscribeChanged(CustomBackups);
        
        // The errors model fetches error lists on demand through GetErrorsOfType, which forwards
        // to a GetBackupErrors request.
        Errors = new DashboardErrorsModel(GetErrorsOfType);
        SubscribeChanged(Errors);
    }
    
    public FileTransferModel Upload { get; } = new();

    public List<string>? SetupHints { get; private set; }

    public DashboardErrorsModel Errors { get; }

    public bool NoUploadErrors => !Errors.HasVistaSoftUploadErrors;

    /// <summary>
    /// A public field, reassigned from a long in the QuotaGb setter and from
    /// QuotaReachedNotification.
    /// </summary>
    public ByteSizeDisplay QuotaBytes = new(0);

    public string? BaseDataPath { get; private set; }

    public string ManageSubscriptionUrl => _payOptions.Value.Url;
    
    public BackupUidMismatchInfo? BackupUidMismatchInfo { get; private set; }

    public bool BackupUidMismatch => BackupUidMismatchInfo != null;
    public RestoreWizardModel? RestoreWizard { get; private set; }
    
    public CustomBackupsModel CustomBackups { get; }
    
    public bool CanRestoreData => RestoreWizard == null && !IsPaused;

    /// <summary>
    /// Also requires that an integrity-check state has been loaded at least once, which
    /// UpdateDashboard does only when the data UIDs match.
    /// </summary>
    public bool CanStartIntegrityCheck => _integrityCheckState != null && !IsCurrentCheckRunning && !BackupUidMismatch && !IsPaused;

    public bool IsPaused { get; private set; }

    public bool NavigateHome { get; private set; }

    /// <summary>
    /// Progress is shown only while more files remain than there are upload errors: 5 remaining
    /// with 3 errors shows it, 3 remaining with 3 errors hides it.
    /// </summary>
    public bool ShowUploadProgress => Upload.TransferIsRunning && Upload.RemainingFileCount > Errors.VistaSoftUploadErrorCount;

    public bool IsCurrentCheckRunning => _integrityCheckState?.IsRunning ?? false;

    /// <summary>
    /// While a check runs, both the last result and the next execution time are hidden (null).
    /// </summary>
    public IntegrityCheckStateBrief? LastIntegrityCheckState => IsCurrentCheckRunning ? null : _integrityCheckState?.CheckState;

    public DateTime? NextIntegrityCheckTime => IsCurrentCheckRunning ? null : _integrityCheckState?.CheckState?.NextExecution;

    public string GetLastIntegrityCheckInfo()
    {
        var lastCheckState = LastIntegrityCheckState;
        var lastCheckFindings = lastCheckState?.LastFindingsCount;
        var lastCheckTime = lastCheckState?.LastFinished;
        // Both a null and a zero findings count produce the "no problems" text.
        var infoText = lastCheckFindings == 0 || !lastCheckFindings.HasValue ? Nls["No problems were found."] : Nls["The comparison of the local to the cloud data stock shows {0} difference(s).", lastCheckFindings];
        // Without a LastFinished time the whole line is empty, regardless of findings.
        return lastCheckTime != null ? Nls["{0} at {1} - {2}", $"{lastCheckTime:d}", $"{lastCheckTime:t}", infoText] : string.Empty;
    }

    public string GetNextIntegrityCheckTime()
    {
        var nextCheckTime = NextIntegrityCheckTime;
        return nextCheckTime != null ? Nls["{0} at {1}", $"{nextCheckTime:d}", $"{nextCheckTime:t}"] : string.Empty;
    }
    
    /// <summary>
    /// Quota is loaded first, then Upload is subscribed, backups and dashboard state are filled,
    /// and change tracking starts only once everything is populated.
    /// </summary>
    protected override async Task OnInitialize()
    {
        await LoadQuota();
        SubscribeChanged(Upload);
        await UpdateCustomBackups();
        await UpdateDashboard();

        StartChangeTracking();
    }

    private async Task UpdateCustomBackups()
    {
        var states = await Sender.Send(new GetBackupStates.Request());
        CustomBackups.Update(states);
        
        // Only states carrying a SynchronizationFailure are passed to the error model.
        await Errors.UpdateCustomBackupErrors(
            states
            .Select(state => state.SynchronizationFailure)
            .WhereNotNull());

        // Restore statuses are applied after CustomBackups.Update has received the new backup
        // states.
        var restoreStates = await Sender.Send(new GetRestoreStatus.Request());
        foreach (var restore in restoreStates)
        {
            CustomBackups.SetRestoreStatus(restore);
        }
    }

    private async Task LoadQuota()
    {
        // Refresh = true is set here, unlike the stats request in UpdateDashboard.
        var stats = await Sender.Send(new GetBackupStatsRequest() { Refresh = true });
        QuotaGb = stats.AvailableBytes / Gb;
        QuotaUsedGb = stats.UsedBytes / Gb;
        // TotalDataSizeCloud keeps the raw byte count alongside the GB value.
        TotalDataSizeCloud = stats.UsedBytes;
    }

    public void RestoreData()
    {
        // Preconditions: setup status must have supplied a data path, and no wizard may be open
        // while uploads are paused.
        Check.State(BaseDataPath != null, nameof(BaseDataPath) + " != null");
        Check.Property(CanRestoreData, nameof(CanRestoreData));

        // The wizard receives CloseRestoreWizard as its close callback, which clears RestoreWizard
        // and makes CanRestoreData true again.
        RestoreWizard = new RestoreWizardModel(BaseDataPath, Sender, CloseRestoreWizard);
        NotifyChanges();
    }

    public async Task StartIntegrityCheck()
    {
        Check.Property(CanStartIntegrityCheck, nameof(CanStartIntegrityCheck));
        
        await Sender.Send(new StartIntegrityCheckRequest());
    }

    public async Task On(UploadCacheChangedNotification notification)
    {
        // Usage is updated incrementally from the notification between full quota reloads; a null
        // BytesAdded leaves it untouched.
        if (notification.BytesAdded != null)
        {
            var bytesAdded = notification.BytesAdded ?? 0;
            QuotaUsedGb += bytesAdded / Gb;
            TotalDataSizeCloud += bytesAdded;
        }

        await UpdateUploadState(notification.ErrorsChanged);
        NotifyChanges();
    }

    public async Task On(VistaSoftConfigChangedNotification notification)
    {
        // On a setup error only NavigateHome is raised; the dashboard is not reloaded.
        if (notification.IsVistaSoftSetupErrorDetected)
        {
            NavigateHome = true;
            NotifyChanges();
            return;
        }
        await UpdateDashboard();
        NotifyChanges();
    }

    public double QuotaGb
    {
        get => _quotaGb;
        set
        {
            // Updates only on a change larger than 1e-6 GB, or while the stored value is still 0,
            // so the first assignment always takes effect and notifies. For example, 2.5 GB sets
            // QuotaBytes to 2684354560.
            if (Math.Abs(_quotaGb - value) > 0.000001 || _quotaGb == 0)
            {
                _quotaGb = value;
                QuotaBytes = (long)(_quotaGb * Gb);
                NotifyChanges();
            }
        }
    }

    public double QuotaUsedGb { get; set; }

    public long TotalDataSizeCloud { get; set; }

    /// <summary>
    /// 8.5 GB used of 10 GB gives 85. With QuotaGb at 0 the double division yields NaN or infinity,
    /// and PercentageUsedString then shows "&gt; 100%" because the &lt;= 100 test fails.
    /// </summary>
    public double PercentageUsed => QuotaUsedGb / QuotaGb * 100;

    public string PercentageUsedString => !(PercentageUsed <= 100) ? Nls["> 100%"] : Nls["{0}%", Math.Round(PercentageUsed)];
    
    /// <summary>
    /// Covers 85 up to but excluding 100; at 100 or more QuotaWarningText falls through to the "has
    /// run out" branch.
    /// </summary>
    public bool LowStorageSpace => PercentageUsed is >= 85 and < 100;

    public bool ShowQuotaWarningText => QuotaWarningText() is { Length: > 0 };

    public string? QuotaWarningText()
    {
        if (LowStorageSpace)
            return Nls["The storage of your subscription is running out. Please perform an upgrade in good time."];
        else if (PercentageUsed >= 100)
        {
            return Nls["The storage of your subscription has run out. Uploading files is stopped. Please perform an upgrade in good time."];
        }
        return null;
    }

    private async Task UpdateDashboard()
    {
        var status = await Sender.Send(new GetSetupStatusRequest());

        // On a setup error this returns early and leaves hints, mismatch info, upload and
        // integrity state as they were.
        NavigateHome = status.HasSetupError;
        if (NavigateHome)
            return;

        BaseDataPath = status.BaseDataPath;

        if (status.VistaSoftDataUidMatch)
        {
            // Hints are rebuilt from scratch on each refresh.
            SetupHints = [];
            if (status.Hints.HasFlag(SetupHint.ShouldEncryptVistaSoft))
            {
                SetupHints?.Add(Nls["VistaSoft Cloud Drive has detected that the encryption in VistaSoft is not activated. We recommend you activate the encryption in order to be protected from ransomware."]);
            }
        }
        else
        {
            // On a UID mismatch, cloud-side stats and the local data size are gathered for
            // comparison, and the return skips upload and integrity refresh.
            var quotaStats = await Sender.Send(new GetBackupStatsRequest());
            BackupUidMismatchInfo = new BackupUidMismatchInfo()
            {
                TotalBackupDataSize = quotaStats.VistaSoftUsedBytes,
                TotalLocalDataSize = await Sender.Send(new GetTotalLocalDataSizeRequest()),
                LastUploadUtc = quotaStats.VistaSoftLastUploadUtc,
            };
            return;
        }
        
        // Reached only when the UIDs match, so the mismatch state clears as soon as a later status
        // matches again.
        BackupUidMismatchInfo = null;
        await UpdateUploadState(true);
        await UpdateIntegrityCheckState();
    }

    private async Task UpdateIntegrityCheckState()
    {
        var info = await Sender.Send(new GetIntegrityCheckState.Request());
        _integrityCheckState = info;
    }
    
    private async Task UpdateUploadState(bool errorsChanged)
    {
        var curUpload = await Sender.Send(new GetCurrentUploadInfoRequest());

        // The VistaSoft error list is reloaded only when the caller reports changed errors; the
        // pause state and upload state are always refreshed.
        if (errorsChanged)
            await Errors.UpdateVistaSoftErrors(curUpload.Errors);

        IsPaused = curUpload.IsPaused;
        Upload.UpdateFromState(curUpload.UploadState);
    }

    private void CloseRestoreWizard()
    {
        RestoreWizard = null;
        NotifyChanges();
    }

    private async Task<IEnumerable<BackupErrorBase>> GetErrorsOfType(bool isVistaSoftError, string errorType)
    {
        var errors = await Sender.Send(new GetBackupErrors.Request(isVistaSoftError, errorType));
        return errors;
    }

    public QuotaFilledState QuotaFilledLevel()
    {
        var percentage = PercentageUsed;
        
        // 85 or below gives Low, above 85 up to 95 gives Medium, and above 95 gives High, e.g. 90
        // gives Medium and 96 gives High. A NaN percentage fails both tests and yields High.
        if (percentage is <= QuotaFillStateMediumLimit)
            return QuotaFilledState.Low;
        
        return percentage is >= QuotaFillStateMediumLimit and <= QuotaFillStateHighLimit 
            ? QuotaFilledState.Medium 
            : QuotaFilledState.High;
    }

    public Task On(UploadPausedNotification notification)
    {
        // An unchanged pause state returns without calling NotifyChanges.
        if (IsPaused == notification.IsPaused)
            return Task.CompletedTask;

        IsPaused = notification.IsPaused;
        NotifyChanges();

        return Task.CompletedTask;
    }

    public Task On(AgentOutdatedNotification notification)
    {
        NavigateHome = true;
        NotifyChanges();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Repeats the quota and dashboard refresh from OnInitialize without subscribing again or
    /// reloading custom backups.
    /// </summary>
    public async Task OnVisible()
    {
        await LoadQuota();
        await UpdateDashboard();
        
        NotifyChanges();
    }

    public async Task On(IntegrityCheckStateChangedNotification notification)
    {
        await UpdateIntegrityCheckState();
        await UpdateCustomBackups();

        NotifyChanges();
    }

    public void On(QuotaReachedNotification notification)
    {
        // Sets QuotaBytes and the byte total directly; QuotaGb and QuotaUsedGb, and so
        // PercentageUsed, stay as they are until the next LoadQuota.
        QuotaBytes = notification.QuotaSizeBytes;
        TotalDataSizeCloud = notification.BytesUsed;

        NotifyChanges();
    }

    /// <summary>
    /// Progress is forwarded to CustomBackups only; this handler does not call NotifyChanges
    /// itself.
    /// </summary>
    public void On(SynchronizationProgressNotification notification)
    {
        CustomBackups.UpdateSynchronizationProgress(notification.BackupUid, notification.Progress);
    }

    public async Task On(SynchronizationStartingNotification notification)
    {
        // Marks the backup as started and clears any earlier failure before reloading all backup
        // states and their failures.
        CustomBackups.UpdateSynchronizationProgress(notification.BackupUid, SynchronizationProgress.Started);
        CustomBackups.ResetLastFailedStatus(notification.BackupUid);
        
        await UpdateCustomBackups();
    }

    public void On(CustomBackupAddedNotification notification)
    {
        CustomBackups.OnBackupAdded(notification.Backup);
    }

    public void On(CustomBackupReinitializedNotification notification)
    {
        CustomBackups.OnBackupUpdated(notification.NewBackup, notification.OldBackupUid);
    }

    public void On(CustomBackupUpdatedNotification notification)
    {
        CustomBackups.OnBackupUpdated(notification.Backup);
    }

    public void On(SynchronizationStartedNotification notification)
    {
        CustomBackups.OnBackupUpdated(notification.Backup);
    }

    public void On(SynchronizationCompletedNotification notification)
    {
        var backup = notification.FinalBackup;
        // A null progress clears the progress display before the final backup data is applied.
        CustomBackups.UpdateSynchronizationProgress(backup.Uid, null);
        CustomBackups.OnBackupUpdated(backup);
    }

    public async Task On(SynchronizationFailedNotification notification)
    {
        // Progress is cleared and the failure is recorded before the full reload refreshes the
        // error list.
        CustomBackups.UpdateSynchronizationProgress(notification.Failure.BackupUid, null);
        CustomBackups.SetLastFailedStatus(notification.Failure);
        await UpdateCustomBackups();
    }
    
    public async Task On(SynchronizationMissingResetNotification notification)
    {
        // A failure present in the notification is recorded; otherwise any earlier failure for
        // that backup is cleared.
        if (notification.Failure is not null)
            CustomBackups.SetLastFailedStatus(notification.Failure);
        else
            CustomBackups.ResetLastFailedStatus(notification.BackupUid);
        
        await UpdateCustomBackups();
    }

    public void On(CustomRestoreStatusNotification notification)
    {
        // Completed or canceled restores are closed by backup UID; otherwise the status carried in
        // the notification is applied.
        if (notification.IsCompletedOrCanceled)
        {
            CustomBackups.OnRestoreCompletedOrCanceled(notification.Backup.Uid);
            return;
        }
        CustomBackups.SetRestoreStatus(notification.Status);
    }

    public async Task On(CustomBackupDeletedNotification notification)
    {
        // Deletion is handled by reloading all backup and restore states rather than removing one
        // entry.
        await UpdateCustomBackups();
    }

    public void On(CustomBackupCheckStartedNotification notification)
    {
        CustomBackups.OnBackupCheckStarted(notification.BackupUid);
    }

    public void On(CustomBackupCheckFinishedNotification notification)
    {
        // The check result is passed through as the IsCorrupted flag for that backup UID.
        CustomBackups.OnBackupCheckFinished(notification.BackupUid, notification.IsCorrupted);
    }
}
