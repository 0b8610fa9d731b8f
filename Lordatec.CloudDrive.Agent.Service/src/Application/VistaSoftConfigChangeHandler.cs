/*
 * Handles upload re-initialization requests and VistaSoft setup errors for a linked agent. Both
 * paths deactivate uploads, but only the request handler can turn them back on. It does so after
 * the integrity check and, for server config changes, after clearing the queue.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Integrity;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.Documents;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Application;

public sealed class VistaSoftConfigChangeHandler(
    IRepository<LinkStatus> linkStatus,
    UploadControl uploadControl,
    IntegrityCheckManager integrityCheck,
    IProvideVistaSoftInfo vistaSoftInfo) :
    INotificationHandler<VistaSoftConfigChangedNotification>, IRequestHandler<InitializeUploadsRequest>
{
    public async Task Handle(InitializeUploadsRequest request, CancellationToken ct)
    {
        var currentLinkStatus = await linkStatus.GetAsync("1") ?? new LinkStatus();
        if (!currentLinkStatus.IsLinked) return;

        // Uploads stay off during the integrity check and the queue clearing. If CanUpload fails
        // at the end, they remain off.
        uploadControl.DeactivateUploads();
        await integrityCheck.HandleInitializeUploads(request.Cause == UploadsInitializationCause.ServerConfigChanged);
        if (request.Cause == UploadsInitializationCause.ServerConfigChanged)
        {
            await uploadControl.ClearQueue(ct);
        }

        if (!currentLinkStatus.CanUpload(vistaSoftInfo)) return;
        uploadControl.ActivateUploads();
    }

    public async Task Handle(VistaSoftConfigChangedNotification notification, CancellationToken ct)
    {
        // Only a detected setup error matters here; other config changes are ignored.
        if (!notification.IsVistaSoftSetupErrorDetected) return;

        var currentLinkStatus = await linkStatus.GetAsync("1") ?? new LinkStatus();
        if (!currentLinkStatus.IsLinked) return;

        uploadControl.DeactivateUploads();
    }
}
