/*
 * Deletes the stored restore record once it has finished, then publishes
 * RestoreCompletedNotification. Nothing happens when no record exists under key "1". An unfinished
 * record fails the Check.State precondition, so neither the delete nor the publish runs.
 */
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.Framework;

using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

public sealed class CompleteRestoreHandler(IRepository<ActiveRestore> restores, IPublisher publisher) : IRequestHandler<CompleteRestoreRequest>
{
    public async Task Handle(CompleteRestoreRequest request, CancellationToken cancellationToken)
    {
        var restore = await restores.GetAsync("1");

        if (restore == null)
        {
            return;
        }

        Check.State(restore.IsFinished, "restore.IsFinished");

        await restores.DeleteAsync(restore.Id);

        await publisher.Publish(new RestoreCompletedNotification(), cancellationToken);
    }
}
