/*
 * Runs one synchronization of a custom backup to the cloud as a MediatR command. The handler gets
 * a SAS URI from the client and checks the backup against it. If no URI comes back or the check
 * fails, it reinitializes the backup and prepares again. It then does a dry run to size the
 * upload, asks the server to start, stops on a quota result, runs the real synchronization and
 * finalizes with the server. Every path ends with a SynchronizationControl notification that
 * carries the last known cloud size.
 */
using Lordatec.Framework;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

public static class SynchronizeBackup
{
    public sealed class Request : IRequest
    {
        public Request(CustomBackupInfo backup)
        {
            Backup = backup;
        }

        public CustomBackupInfo Backup { get; }
    }

    public sealed class Handler : IRequestHandler<Request>
    {
        private readonly SynchronizationControl _control;
        private readonly ISynchronizeBackup _client;
        private readonly CustomBackupStorage _storage;
        private readonly Integrity.ReinitializeBackup _backup;

        public Handler(
            SynchronizationControl control, 
            ISynchronizeBackup client,
            CustomBackupStorage storage,
            Integrity.ReinitializeBackup backup)
        {
            _control = control;
            _client = client;
            _storage = storage;
            _backup = backup;
        }

        public async Task Handle(Request request, CancellationToken ct)
        {
            var latestBackupInfo = request.Backup;
            // Cloud size before this run. It changes only after the server accepts the start, so a
            // cancel or failure before that point reports the size from before the run.
            var latestBackupSizeInCloud = latestBackupInfo.TotalSize;

            try
            {
                // Prepare
                var sasUri = await _client.PrepareSynchronization(latestBackupInfo.Uid, ct);

                ct.ThrowIfCancellationRequested();

                // Check backup
                var reinitialize = sasUri is null ||
                                   !await _storage.CheckBackup(latestBackupInfo, sasUri, ct);

                ct.ThrowIfCancellationRequested();

                if (reinitialize)
                {
                    var oldBackupUid = latestBackupInfo.Uid;
                    // The old Uid is kept so the control receives both the previous Uid and the
                    // replacement backup info.
                    latestBackupInfo = await _backup.Reinitialize(latestBackupInfo, ct);
                    _control.NotifyReinitialized(oldBackupUid, latestBackupInfo);

                    ct.ThrowIfCancellationRequested();

                    // Prepares again for the reinitialized backup's Uid. A null result here fails
                    // the run through Check.State instead of retrying.
                    sasUri = await _client.PrepareSynchronization(latestBackupInfo.Uid, ct);

                    ct.ThrowIfCancellationRequested();

                    Check.State(sasUri is not null, "Failed to prepare for synchronization after reinitialization of the backup!");
                }

                // Start
                long newBackupSize;

                try
                {
                    // With dryRun set, the returned byte count becomes the size sent to
                    // StartSynchronization, so the server can reject on quota before the real
                    // transfer.
                    var newBackupSizeBytes = await _storage.SynchronizeAsync(
                        latestBackupInfo,
                        sasUri!,
                        progress => _control.NotifyProgress(latestBackupInfo.Uid, progress),
                        ct,
                        dryRun: true
                    );

                    ct.ThrowIfCancellationRequested();

                    var startResult = await _client.StartSynchronization(latestBackupInfo.Uid, newBackupSizeBytes, ct);
                    ct.ThrowIfCancellationRequested();

                    // On quota, only the control is notified and the method returns.
                    // FinalizeSynchronization is not called.
                    if (startResult is ISynchronizeBackup.QuotaReached quotaReached)
                    {
                        await _control.NotifyQuotaReached(latestBackupInfo, latestBackupSizeInCloud, quotaReached.QuotaSizeBytes, quotaReached.BytesUsed);
                        return;
                    }

                    var startSuccess = startResult as ISynchronizeBackup.StartSuccess;
                    Check.State(startSuccess is not null);

                    // The server must return the same backup. Its info then replaces the local
                    // copy, and its TotalSize becomes the cloud size for later notifications.
                    Check.State(latestBackupInfo.Uid == startSuccess.Backup.Uid);
                    latestBackupInfo = startSuccess.Backup;

                    await _control.NotifyStarted(latestBackupInfo, latestBackupSizeInCloud);
                    latestBackupSizeInCloud = latestBackupInfo.TotalSize;

                    // Synchronize backup
                    newBackupSize = await _storage.SynchronizeAsync(
                        latestBackupInfo,
                        sasUri!,
                        progress => _control.NotifyProgress(latestBackupInfo.Uid, progress),
                        ct);

                    ct.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    // Only a CustomBackupException whose errors include BackupCorruptedError flags
                    // the backup as corrupted on the server.
                    var isCorrupted = ex is CustomBackupException cbe &&
                                      cbe.GetErrors(latestBackupInfo).Any(err =>
                                          err is Integrity.BackupCorruptedError);

                    // Uses CancellationToken.None so the server still hears about the failure when
                    // ct is already cancelled. The rethrow then reaches the outer catches.
                    latestBackupInfo = await _client.FinalizeSynchronization(latestBackupInfo.Uid,
                        null,
                        isCorrupted,
                        ex.Message,
                        CancellationToken.None
                    );

                    throw;
                }

                // Finalize
                latestBackupInfo = await _client.FinalizeSynchronization(latestBackupInfo.Uid, newBackupSize, false, null, CancellationToken.None);

                await _control.NotifyCompleted(latestBackupInfo, latestBackupSizeInCloud);
            }
            catch (OperationCanceledException)
            {
                // Cancelled
                await _control.NotifyCanceled(latestBackupInfo, latestBackupSizeInCloud);
            }
            catch (CustomBackupException ex)
            {
                await _control.NotifyFailed(latestBackupInfo, latestBackupSizeInCloud, ex);
            }
            catch (HttpRequestException ex)
            {
                await _control.NotifyFailed(latestBackupInfo, latestBackupSizeInCloud, ex);
            }
            catch (Exception ex)
            {
                await _control.NotifyFailed(latestBackupInfo, latestBackupSizeInCloud, ex);
            }
        }
    }

    public interface ISynchronizeBackup
    {
        /// <summary>
        /// A null result makes the handler reinitialize the backup.
        /// </summary>
        Task<Uri?> PrepareSynchronization(Guid backupUid, CancellationToken ct);

        Task<StartResult> StartSynchronization(Guid backupUid, long newBackupSize, CancellationToken ct);

        /// <summary>
        /// The handler passes a null size plus an error message on failure, and the size with a
        /// null message on success.
        /// </summary>
        Task<CustomBackupInfo> FinalizeSynchronization(Guid backupUid, long? newBackupSize, bool isCorrupted, string? errorMessage, CancellationToken ct);


        /// <summary>
        /// The handler accepts only StartSuccess and QuotaReached; any other subtype fails
        /// Check.State.
        /// </summary>
        public abstract record StartResult;

        public sealed record StartSuccess(CustomBackupInfo Backup) : StartResult;

        public sealed record QuotaReached(long QuotaSizeBytes, long BytesUsed) : StartResult;
    }
}
