/*
 * Stops uploads as soon as the agent is unlinked, without reading any stored state, and completes
 * synchronously.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Upload;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Application;

public sealed class UnlinkedFromLordatecIdHandler(UploadControl uploadControl) : INotificationHandler<UnlinkedFromLordatecIdNotification>
{
    public Task Handle(UnlinkedFromLordatecIdNotification notification, CancellationToken ct)
    {
        uploadControl.DeactivateUploads();
        return Task.CompletedTask;
    }
}
