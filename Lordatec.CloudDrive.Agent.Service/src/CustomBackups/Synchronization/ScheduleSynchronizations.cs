/*
 * Keeps one queued wake-up Request for custom backup synchronizations and starts the backups whose
 * daily time has come. Link, backup-change, service-start and integrity events all funnel into
 * CheckNextSynchronization. It cancels queued Requests, reloads the backups, queues
 * StartSynchronization for each backup due in the current minute, and schedules a new Request at
 * the earliest next daily time, which re-enters the same method when it fires. Most entry points
 * first check whether each backup's previous slot passed without a run, and record or clear a
 * missed-synchronization error, publishing a notification on each change.
 */
using System.Net;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Integrity;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Agent.Service.Lifecycle.Scheduler;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.Framework;
using MediatR;


namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;

public static class ScheduleSynchronizations
{
    public sealed class Request : IRequest
    {
    }

    /// <summary>
    /// Gates scheduling on integrity checks. A finished check queues a Request for immediate
    /// execution, which the Handler turns into a fresh schedule; other state changes are ignored.
    /// </summary>
    public sealed class IntegrityNotificationHandler(RequestScheduler scheduler) : INotificationHandler<IntegrityCheckStateChangedNotification>
    {
        private readonly RequestScheduler _scheduler = scheduler;
        
        public Task Handle(IntegrityCheckStateChangedNotification notification, CancellationToken ct)
        {
            switch ( notification.StateChange ) {
                case IntegrityCheckStateChange.Cancelled: {
                    // A failed integrity check stops scheduled runs until a finished check
                    // schedules them again.
                    _scheduler.CancelAll<Request>();
                    break;
                }
                case IntegrityCheckStateChange.Finished: {
                    _scheduler.Schedule(new Request(), SystemTime.Now(), uid: null);
                    break;
                }
            }
            
            return Task.CompletedTask;
        }
    }
    
    public sealed class Handler(
        CustomBackupRepository                         repository,
        IRepository<LinkStatus>                        linkStatus,
        IRepository<SynchronizationFailure>            syncFailures,
        RequestScheduler                               scheduler,
        IPublisher                                     publisher,
        ILogger<Handler>                               logger) : IRequestHandler<Request>,
                                                                 INotificationHandler<ServiceStartedNotification>,
                                                                 INotificationHandler<LinkedToLordatecIdNotification>,
                                                                 INotificationHandler<UnlinkedFromLordatecIdNotification>,
                                                                 INotificationHandler<CustomBackupAddedNotification>,
                                                                 INotificationHandler<CustomBackupUpdatedNotification>,
                                                                 INotificationHandler<CustomBackupDeletedNotification>,
                                                                 INotificationHandler<CustomBackupReinitializedNotification>
    {
        private readonly CustomBackupRepository                         _repository = repository;
        private readonly IRepository<LinkStatus>                        _linkStatus = linkStatus;
        private readonly IRepository<SynchronizationFailure>            _syncFailures = syncFailures;
        private readonly RequestScheduler                               _scheduler = scheduler;
        private readonly IPublisher                                     _publisher = publisher;
        private readonly Lordatec.Framework.Common.Logging.ILogger         _logger = logger;

        /// <summary>
        /// A fired wake-up only recomputes the schedule and starts due backups, without the
        /// missed-run check.
        /// </summary>
        public async Task Handle(Request request, CancellationToken ct)
        {
            await CheckNextSynchronization(ct, false);
        }

        public async Task Handle(ServiceStartedNotification notification, CancellationToken ct)
        {
            // The link status is a single document stored under id "1". Startup leaves the
            // schedule untouched unless that document exists, is linked and is not outdated.
            var linkStatus = await _linkStatus.GetAsync("1");
            if ( linkStatus?.IsLinked != true || linkStatus.Outdated ) {
                return;
            }
            await CheckNextSynchronization(ct);
        }

        public async Task Handle(LinkedToLordatecIdNotification notification, CancellationToken ct)
        {
            await CheckNextSynchronization(ct);
        }

        public Task Handle(UnlinkedFromLordatecIdNotification notification, CancellationToken ct)
        {
            // Only queued wake-up Requests are cancelled here; StartSynchronization requests
            // already queued are not touched.
            _scheduler.CancelAll<Request>();

            return Task.CompletedTask;
        }

        public async Task Handle(CustomBackupAddedNotification notification, CancellationToken ct)
        {
            await CheckNextSynchronization(ct, false);
        }

        public async Task Handle(CustomBackupUpdatedNotification notification, CancellationToken ct)
        {
            // Updates to a backup that is not yet initialized leave the schedule alone.
            if ( notification.Backup.IsInitialized ) {
                await CheckNextSynchronization(ct);
            }
        }

        public async Task Handle(CustomBackupDeletedNotification notification, CancellationToken ct)
        {
            await CheckNextSynchronization(ct, false);
        }

        public async Task Handle(CustomBackupReinitializedNotification notification, CancellationToken ct)
        {
            await CheckNextSynchronization(ct);
        }

        private async Task CheckNextSynchronization(CancellationToken ct, Boolean checkForMissedSynchronizations = true)
        {
            // Cancelling first keeps a single wake-up queued. Each return path below either
            // schedules one new Request or none, so a client error or a list with no initialized
            // backups stops scheduling until another event calls this method.
            _scheduler.CancelAll<Request>();

            CustomBackupInfo[] backups;
            try {
                backups = await _repository.GetAllBackups(ct);
            }
            catch ( HttpRequestException ex ) {
                // Client errors (400–499) end scheduling, while server errors and failures without
                // a status code retry after 15 minutes. For example, a 503 queues a Request at now
                // + 15 min, and a 404 queues nothing.
                if ( ex.StatusCode is >= HttpStatusCode.BadRequest and < HttpStatusCode.InternalServerError ) {
                    _logger.Warn("Failed to get third-party backup settings, will not retry later.", ex);
                    return;
                }
                _logger.Warn("Failed to get third-party backup settings, will retry later.", ex);
                _scheduler.Schedule(new Request(), SystemTime.Now().AddMinutes(15), uid: null);
                return;
            }

            var now             = SystemTime.Now();
            var nextSynchroTime = DateTime.MaxValue;
            foreach ( var backup in backups ) {
                if ( backup.IsInitialized ) {
                    if ( checkForMissedSynchronizations ) {
                        await CheckForMissedSynchronization(backup, now, ct);
                    }
                    // Today's run time. With ScheduledTime 02:00: at 02:00:30 the run is inside
                    // its one-minute window, so it starts now and the candidate becomes tomorrow
                    // 02:00. At 01:30 the candidate is today 02:00, and at 03:00 it is tomorrow
                    // 02:00.
                    var exactSynchronizationTime = now.Date.Add(backup.ScheduledTime.ToTimeSpan());
                    // The one-minute window lets a wake-up that fires slightly late still start
                    // the run; anything later counts as past and waits for the next day.
                    if ( now >= exactSynchronizationTime && now < exactSynchronizationTime.AddMinutes(1) ) {
                        _scheduler.Schedule(new StartSynchronization.Request(backup), now, uid: null);
                        nextSynchroTime = ( exactSynchronizationTime.AddDays(1) < nextSynchroTime ) ? exactSynchronizationTime.AddDays(1) : nextSynchroTime;
                    }
                    else {
                        var next = ( now > exactSynchronizationTime ) ? exactSynchronizationTime.AddDays(1) : exactSynchronizationTime;
                        nextSynchroTime = ( next < nextSynchroTime ) ? next : nextSynchroTime;
                    }
                }
            }

            // MaxValue here means no initialized backup was found, so no wake-up is queued.
            if ( nextSynchroTime < DateTime.MaxValue ) {
                _scheduler.Schedule(new Request(), nextSynchroTime, uid: null);
            }
        }

        private async Task CheckForMissedSynchronization(CustomBackupInfo backup, DateTime now, CancellationToken ct)
        {
            // Finds the latest slot that should already have run. With ScheduledTime 02:00, now
            // 03:00 gives today 02:00, while now 01:30 or exactly 02:00 gives yesterday 02:00.
            var previousSynchronizationTime = now.Date.Add(backup.ScheduledTime.ToTimeSpan());
            if ( now.TimeOfDay <= backup.ScheduledTime.ToTimeSpan() ) {
                previousSynchronizationTime = previousSynchronizationTime.AddDays(-1);
            }

            var syncFailure = await _syncFailures.GetAsync(backup.Uid.ToString());
            // The slot counts as handled if the backup was created after it, synchronized after
            // it, or a recorded failure started after it; then only a stale missed error is
            // cleared.
            if ( backup.CreatedAt > previousSynchronizationTime ) {
                await RemoveNotSynchronizedError(syncFailure, ct);
            }
            else if ( backup.LastSynchronizedAt.HasValue && backup.LastSynchronizedAt.Value > previousSynchronizationTime ) {
                await RemoveNotSynchronizedError(syncFailure, ct);
            }
            else if ( syncFailure?.StartedAt is not null && syncFailure.StartedAt.Value > previousSynchronizationTime ) {
                await RemoveNotSynchronizedError(syncFailure, ct);
            }
            else {
                _logger.WarnFormat("Synchronization of custom backup '{0}' with UID '{1}' was missed on {2}",
                                   backup.Name,
                                   backup.Uid,
                                   $"{previousSynchronizationTime:g}");

                var error = new SynchronizationMissedError(backup, previousSynchronizationTime);
                // A new failure document is created when none exists. An existing one is changed
                // only if its missed error names a different slot, so repeated checks for the same
                // slot store and publish nothing.
                if ( syncFailure is null ) {
                    syncFailure = SynchronizationFailure.Create(backup.Uid, error);
                }
                else if ( !UpdateNotSynchronizedError(syncFailure, error) ) {
                    return;
                }

                await _syncFailures.UpsertAsync(syncFailure);

                await _publisher.Publish(new SynchronizationFailedNotification { Failure = syncFailure }, ct);
            }
        }

        private async Task RemoveNotSynchronizedError(SynchronizationFailure syncFailure, CancellationToken ct)
        {
            // No write happens when there is no failure document or it holds no missed error.
            if ( syncFailure?.Errors.Exists(error => error is SynchronizationMissedError) != true ) { // no error, or no missed error
                return;
            }

            // If the missed error is the only error, the whole document is deleted and the reset
            // notification carries just the backup UID. Otherwise the missed errors are removed,
            // the rest are kept, and the notification carries the updated failure.
            if ( syncFailure.Errors is [SynchronizationMissedError] ) {
                await _syncFailures.DeleteAsync(syncFailure.Id);
                await _publisher.Publish(new SynchronizationMissingResetNotification(syncFailure.BackupUid), ct);
            }
            else if ( syncFailure.Errors.RemoveAll(error => error is SynchronizationMissedError) > 0 ) {
                await _syncFailures.UpsertAsync(syncFailure);
                await _publisher.Publish(new SynchronizationMissingResetNotification(syncFailure), ct);
            }
        }

        /// <summary>
        /// Swaps the stored missed error for the new one. It returns false, leaving the failure
        /// unchanged, when the stored error already has the same LastMissedAt.
        /// </summary>
        private static Boolean UpdateNotSynchronizedError(SynchronizationFailure failure, SynchronizationMissedError error)
        {
            var failureDate = failure.Errors.OfType<SynchronizationMissedError>().SingleOrDefault();
            if ( failureDate != null ) {
                if ( failureDate.LastMissedAt == error.LastMissedAt ) {
                    return false;
                }
                failure.Errors.Remove(failureDate);
            }
            failure.Errors.Add(error);
            return true;
        }
    }
}
