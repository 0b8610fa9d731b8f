/*
 * Turns a range of domain notifications into a recomputation of the application state. Each
 * handler calls UpdateStateOnCommit, which registers a callback that sends a new Request through
 * the scope factory. The nested Handler then asks ApplicationStateManager for a fresh state and
 * publishes ApplicationStateChangedNotification only when ApplicationStateHolder reports a change.
 * Upload cache changes are filtered first: they refresh the cached storage figures and ask for a
 * recomputation only when those figures or the error set changed.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.AutoUpdate;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Agent.Service.VistaSoft;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.WebContracts;
using Lordatec.Encryption;
using Lordatec.Framework.Common.Logging;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Application;

public sealed class ApplicationStatePublisher(
    IGetBackupStats backupStats,
    UploadSizeCache uploadSizeCache,
    ILogger<ApplicationStatePublisher> log,
    IServiceScopeFactory scopes,
    IExecuteOnCommit callbacks)
    : INotificationHandler<LinkedToLordatecIdNotification>,
        INotificationHandler<UnlinkedFromLordatecIdNotification>,
        INotificationHandler<RestoreStatusChangedNotification>,
        INotificationHandler<RestoreCompletedNotification>,
        INotificationHandler<UploadCacheChangedNotification>,
        INotificationHandler<LowStorageNotification>,
        INotificationHandler<VistaSoftConfigChangedNotification>,
        INotificationHandler<AgentOutdatedNotification>,
        INotificationHandler<SynchronizationCompletedNotification>,
        INotificationHandler<SynchronizationFailedNotification>,
        INotificationHandler<CustomBackupUpdatedNotification>,
        INotificationHandler<CustomBackupDeletedNotification>,
        INotificationHandler<CustomBackupCheckFinishedNotification>
{
    /// <summary>
    /// The send is registered with callbacks.OnCommit instead of being made immediately, so the
    /// state is recomputed only when that callback runs, not inside the current notification
    /// handling. The returned task is already completed, so the awaits in the handlers below do no
    /// real waiting. The token is captured by the closure and passed on to SendNoWait.
    /// </summary>
    private Task UpdateStateOnCommit(CancellationToken ct)
    {
        callbacks.OnCommit(() => scopes.SendNoWait(new Request(), ct));
        return Task.CompletedTask;
    }

    public async Task Handle(LinkedToLordatecIdNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    public async Task Handle(UnlinkedFromLordatecIdNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    public async Task Handle(RestoreStatusChangedNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    public async Task Handle(RestoreCompletedNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    public async Task Handle(LowStorageNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    public async Task Handle(VistaSoftConfigChangedNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    public async Task Handle(AgentOutdatedNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    /// <summary>
    /// With no BytesAdded value, only ErrorsChanged decides. Otherwise the cache is updated first.
    /// A null result means the cache could not account for the change itself, so fresh stats are
    /// fetched and stored.
    /// </summary>
    public async Task Handle(UploadCacheChangedNotification notification, CancellationToken ct)
    {
        var statsChanged = false;
        if (notification.BytesAdded is { } bytesAdded)
        {
            var statsSet = uploadSizeCache.OnUploadChanged(bytesAdded);
            // A non-null result is used as is. For example, false from the cache suppresses the
            // recomputation unless ErrorsChanged is set.
            if (statsSet is { } fromCacheUpdated)
            {
                statsChanged = fromCacheUpdated;
            }
            else
            {
                try
                {
                    var stats = await backupStats.GetStatsAsync(false, ct);
                    uploadSizeCache.SetStats(stats.AvailableBytes, stats.UsedBytes);
                    statsChanged = true;
                }
                catch (HttpRequestException e)
                {
                    log.WarnFormat(e, "Failed to determine the stats.");
                    statsChanged = false;
                }
            }
        }

        if (notification.ErrorsChanged || statsChanged)
        {
            await UpdateStateOnCommit(ct);
        }
    }

    public async Task Handle(SynchronizationFailedNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    public async Task Handle(CustomBackupUpdatedNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    public async Task Handle(CustomBackupDeletedNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    /// <summary>
    /// Returns the task directly instead of awaiting it, with the same effect as the other
    /// handlers.
    /// </summary>
    public Task Handle(SynchronizationCompletedNotification notification, CancellationToken ct)
    {
        return UpdateStateOnCommit(ct);
    }

    public async Task Handle(CustomBackupCheckFinishedNotification notification, CancellationToken ct)
    {
        await UpdateStateOnCommit(ct);
    }

    /// <summary>
    /// An empty request whose only job is to route into Handler via the scope factory.
    /// </summary>
    public sealed class Request : IRequest;

    public sealed class Handler(
        IPublisher publisher,
        ApplicationStateHolder appStateHolder,
        ApplicationStateManager appStateManager) : IRequestHandler<Request>
    {
        /// <summary>
        /// The state is recomputed on every request, but the holder decides whether it differs from
        /// the stored one. Only a true result from UpdateState publishes
        /// ApplicationStateChangedNotification, so repeated requests with an unchanged state
        /// publish nothing.
        /// </summary>
        public async Task Handle(Request request, CancellationToken ct)
        {
            var newState = await appStateManager.UpdateState();
            if (appStateHolder.UpdateState(newState))
            {
                await publisher.Publish(new ApplicationStateChangedNotification { NewState = newState }, ct);
            }
        }
    }
}
