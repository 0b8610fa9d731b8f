/*
 * Works out the current application state from the VistaSoft configuration, the stored link
 * status, restore and backup-file records, custom backup errors and storage usage. It publishes a
 * change notification when the result differs from the singleton holder's state. Checks run in a
 * fixed priority order and the first match wins. For example, an unlinked agent reports
 * NotLinkedWithLordatecId even if uploads have failed. The holder is shared while this manager is
 * scoped, so change detection works across scopes.
 */
using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework.Common.Collections;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Application;

public sealed class ApplicationStateManager
{
    private readonly ApplicationStateHolder _appStateHolder;
    private readonly IProvideVistaSoftInfo _vistaSoftInfo;
    private readonly IRepository<LinkStatus> _status;
    private readonly CustomBackupErrorChecker _customBackupErrors;
    private readonly IPublisher _publisher;
    private readonly IRepository<ActiveRestore> _activeRestore;
    private readonly IRepository<BackupFile> _backupFiles;
    private readonly UploadSizeCache _uploadSizeCache;

    public ApplicationStateManager(ApplicationStateHolder appStateHolder, IPublisher publisher, IRepository<ActiveRestore> activeRestore,
        IRepository<BackupFile> backupFiles, UploadSizeCache uploadSizeCache, IProvideVistaSoftInfo vistaSoftInfo, IRepository<LinkStatus> status, CustomBackupErrorChecker customBackupErrors)
    {
        _appStateHolder = appStateHolder;
        _vistaSoftInfo = vistaSoftInfo;
        _status = status;
        _customBackupErrors = customBackupErrors;

        _publisher = publisher;

        _activeRestore = activeRestore;
        _backupFiles = backupFiles;
        _uploadSizeCache = uploadSizeCache;
    }

    /// <summary>
    /// Always returns the determined state, even when it is unchanged. Only a real transition
    /// publishes a notification.
    /// </summary>
    public async Task<ApplicationState> UpdateState()
    {
        var state = await DetermineState();
        if (_appStateHolder.UpdateState(state))
        {
            await _publisher.Publish(
                new ApplicationStateChangedNotification { NewState = state });
        }

        return state;
    }

    private async Task<ApplicationState> DetermineState()
    {
        var configInfo = _vistaSoftInfo.GetVistaSoftInfo();
        // A missing data path and a missing local version both count as VistaSoft missing.
        if (string.IsNullOrEmpty(configInfo.BaseDataPath)) return ApplicationState.VistaSoftMissing;
        if (configInfo.LocalVersion == null) return ApplicationState.VistaSoftMissing;

        // Link status is one document stored under id "1". If it is absent, a default LinkStatus
        // is checked instead.
        var currentStatus = await _status.GetAsync("1") ?? new LinkStatus();
        // Outdated outranks every later check, including not being linked.
        if (currentStatus.Outdated)
        {
            return ApplicationState.Outdated;
        }

        if (!currentStatus.VistaSoftVersionMatch(configInfo.LocalVersion))
        {
            return ApplicationState.VistaSoftVersionMismatch;
        }

        if (currentStatus.ProvisionLostBecauseOfInactiveSubscription)
        {
            return ApplicationState.NoActiveSubscription;
        }

        if (!currentStatus.IsLinked)
        {
            return ApplicationState.NotLinkedWithLordatecId;
        }

        // The data uid and encryption-file checks run only once linking is confirmed.
        if (!currentStatus.VistaSoftDataUidMatch(configInfo.LocalDataUid))
        {
            return ApplicationState.VistaSoftDataMismatch;
        }
             
        if (configInfo.EncryptionFileMissingOrCorrupt)
        {
            return ApplicationState.VistaSoftEncryptionDefect;
        }
        
        // A restore error outranks upload failures. A missing restore record counts as no error.
        var activeRestore = await _activeRestore.GetAsync("1");
        if (activeRestore?.HasError == true)
        {
            return ApplicationState.RestoreFailure;
        }

        // Any invalid configured path, or any backup file with a permanent error, means upload
        // failure. Short-circuiting skips the database count when invalid paths already exist.
        bool uploadFailure =
            configInfo.InvalidPaths.Count > 0
            || await _backupFiles.Find(file => file.Error != null && file.Error.IsPermanent).CountAsync() > 0;

        // Custom backup errors are queried only if no upload failure has been found yet.
        uploadFailure = uploadFailure || await _customBackupErrors.HasErrors();

        if (uploadFailure)
        {
            return ApplicationState.UploadFailure;
        }

        // Low storage is reported only when every earlier check passed.
        if (_uploadSizeCache.HasLowStorage)
        {
            return ApplicationState.LowStorageSpace;
        }

        return ApplicationState.Running;
    }
}
