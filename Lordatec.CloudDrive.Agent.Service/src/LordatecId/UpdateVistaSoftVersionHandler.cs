/*
 * Sends a newer local VistaSoft version to the provisioning data, both at service start and on an
 * explicit request; both paths run the same method. It reads the link status, or a new default one
 * when none is stored. It does nothing unless the status allows upload and the local version is
 * higher than the stored one. Otherwise it sends the local version, stores the version that comes
 * back and saves the status.
 */
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.Framework.Common.Logging;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class UpdateVistaSoftVersionHandler
    : IRequestHandler<UpdateVistaSoftVersionRequest>,
        INotificationHandler<ServiceStartedNotification>
{
    private readonly IRepository<LinkStatus> _linkStatus;
    private readonly IProvideVistaSoftInfo _vistaSoftInfo;
    private readonly IUpdateProvisionData _updateProvisionData;
    private readonly ILogger _logger;

    public UpdateVistaSoftVersionHandler(
        IUpdateProvisionData updateProvisionData,
        IRepository<LinkStatus> linkStatus,
        IProvideVistaSoftInfo vistaSoftInfo,
        ILogger<UpdateVistaSoftVersionHandler> logger)
    {
        this._linkStatus = linkStatus;
        this._vistaSoftInfo = vistaSoftInfo;
        this._updateProvisionData = updateProvisionData;
        this._logger = logger;
    }

    public async Task Handle(ServiceStartedNotification notification, CancellationToken cancellationToken)
    {
        await this.UpdateProvisionedVersion(cancellationToken);
    }

    public async Task Handle(UpdateVistaSoftVersionRequest request, CancellationToken cancellationToken)
    {
        await this.UpdateProvisionedVersion(cancellationToken);
    }

    public async Task UpdateProvisionedVersion(CancellationToken cancellationToken)
    {
        var status = await this._linkStatus.GetAsync("1");

        // When nothing is stored, a new LinkStatus is used, and whether it passes CanUpload
        // decides if anything is sent or saved.
        var linkStatus = status ?? new LinkStatus();

        var localVistaSoftInfo = this._vistaSoftInfo.GetVistaSoftInfo();

        if (!linkStatus.CanUpload(this._vistaSoftInfo) ||
            localVistaSoftInfo.LocalVersion <= linkStatus.VistaSoftVersion)
        {
            return;
        }

        try
        {
            var newVersion = await this._updateProvisionData.UpdateVistaSoftVersion(
                localVistaSoftInfo.LocalVersion,
                cancellationToken);
            linkStatus.UpdateVistaSoftVersion(newVersion);

            await this._linkStatus.UpsertAsync(linkStatus);
        }
        catch (Exception e)
        {
            this._logger.Warn($"Could not check and update VistaSoft provisioning data!", e);
        }
    }
}
