/*
 * On service start, resumes an unfinished restore or otherwise prepares uploads. The two paths
 * exclude each other, so this handler does not activate uploads while an unfinished restore
 * exists.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Application;

public sealed class StartupHandler(
    IRepository<LinkStatus> linkStatus,
    IRepository<ActiveRestore> restores,
    IProvideVistaSoftInfo vistaSoftInfo,
    UploadControl uploadControl,
    RestoreProcess restoreProcess,
    IExecuteOnCommit callbacks
) : INotificationHandler<ServiceStartedNotification>
{
    public async Task Handle(ServiceStartedNotification notification, CancellationToken ct)
    {
        var currentLinkStatus = await linkStatus.GetAsync("1") ?? new LinkStatus();
        var currentRestore = await restores.GetAsync("1");
        // A null restore record, or one that is finished, falls through to the upload branch.
        if (currentRestore is { IsFinished: false })
        {
            // An unfinished restore is deleted rather than resumed when the agent is unlinked or
            // outdated.
            if (!currentLinkStatus.IsLinked || currentLinkStatus.Outdated)
            {
                await restores.DeleteAsync("1");
            }
            else
            {
                var initialRequest = currentRestore.CreateRequest();
                // The request is built now, but the restore starts only once the commit callback
                // runs.
                callbacks.OnCommit(() => restoreProcess.Start(initialRequest, false));
            }
        }
        else
        {
            if (!currentLinkStatus.CanUpload(vistaSoftInfo)) return;
            if (currentLinkStatus.Outdated) return;

            // Queue creation is deferred to the commit callback, while activation happens
            // immediately.
            callbacks.OnCommit(() => uploadControl.CreateInitialQueue(ct));
            uploadControl.ActivateUploads();
        }
    }
}
