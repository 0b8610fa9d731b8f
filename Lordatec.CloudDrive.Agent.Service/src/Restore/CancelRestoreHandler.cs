/*
 * Cancels the active restore, either on an explicit cancel request or when a Lordatec ID unlink
 * notification arrives; both handlers go through CancelRestore. It stops the running process,
 * loads the record under key "1", marks it cancelled and saves it. It then publishes a status
 * notification and registers a callback that starts the process again from a request rebuilt from
 * that record.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;

using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

public sealed class CancelRestoreHandler(RestoreProcess restoreProcess, IRepository<ActiveRestore> restores, IPublisher publisher, IExecuteOnCommit callbacks) : IRequestHandler<CancelRestoreRequest>, INotificationHandler<UnlinkedFromLordatecIdNotification>
{
    public async Task Handle(CancelRestoreRequest request, CancellationToken cancellationToken)
    {
        await CancelRestore(cancellationToken);
    }

    public async Task Handle(UnlinkedFromLordatecIdNotification notification, CancellationToken cancellationToken)
    {
        await CancelRestore(cancellationToken);
    }

    async Task CancelRestore(CancellationToken cancellationToken)
    {
        await restoreProcess.Stop();

        var restore = await restores.GetAsync("1");

        // A missing record counts as finished, so the method returns after only stopping the
        // process.
        if ((restore?.IsFinished ?? true))
        {
            return;
        }
        
        // Read before Cancel so the notification reports the error flag as it stood before
        // cancelling.
        var restoreHadErrors = restore.HasError;

        restore.Cancel();
        
        await restores.UpsertAsync(restore);

        await publisher.Publish(new RestoreStatusChangedNotification { Status = RestoreStatus.From(restore), HadErrors = restoreHadErrors }, cancellationToken);

        // Built before registration so the callback captures a fixed request.
        var initialRequest = restore.CreateRequest();

        callbacks.OnCommit(() => restoreProcess.Start(initialRequest, true));
    }
}
