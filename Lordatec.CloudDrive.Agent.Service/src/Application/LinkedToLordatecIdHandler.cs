/*
 * Reacts to linking by clearing the upload queue and reactivating uploads, but only when the
 * stored link status, read or defaulted, allows uploading.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.Documents;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Application;

public sealed class LinkedToLordatecIdHandler(
    IRepository<LinkStatus> linkStatus,
    UploadControl uploadControl,
    IProvideVistaSoftInfo vistaSoftInfo
) : INotificationHandler<LinkedToLordatecIdNotification>
{
    public async Task Handle(LinkedToLordatecIdNotification notification, CancellationToken ct)
    {
        // A missing record under key "1" is treated as a fresh default LinkStatus.
        var currentLinkStatus = await linkStatus.GetAsync("1") ?? new LinkStatus();
        if (!currentLinkStatus.CanUpload(vistaSoftInfo)) return;

        await uploadControl.ClearQueue(ct);
        uploadControl.ActivateUploads();
    }
}
