/*
 * Unlinks the agent from its identity account and returns the URL to send the user to. A stored
 * identity token is required. It publishes UnlinkingFromLordatecIdNotification, then tries to
 * deprovision remotely and only logs a failure. It marks the status unlinked and logged out, saves
 * it, publishes UnlinkedFromLordatecIdNotification, clears the in-memory tokens and asks for a
 * logout URL.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class UnlinkFromLordatecIdHandler : IRequestHandler<UnlinkFromLordatecIdRequest, string>
{
    private readonly IProvisioningApi _provisioningApi;
    private readonly ILogger<UnlinkFromLordatecIdHandler> _log;
    private readonly IRepository<LinkStatus> _linkStatus;
    private readonly TokenHolder _holder;
    private readonly IPublisher _publisher;
    private readonly ILordatecIdClient _client;

    public UnlinkFromLordatecIdHandler(
        IRepository<LinkStatus> linkStatus,
        TokenHolder holder,
        IPublisher publisher,
        ILordatecIdClient client,
        IProvisioningApi provisioningApi,
        ILogger<UnlinkFromLordatecIdHandler> log)
    {
        this._provisioningApi = provisioningApi;
        this._log = log;
        this._linkStatus = linkStatus;
        this._holder = holder;
        this._publisher = publisher;
        this._client = client;
    }

    public async Task<string> Handle(UnlinkFromLordatecIdRequest request, CancellationToken cancellationToken)
    {
        var status = await this._linkStatus.GetAsync("1");
        Check.State(!string.IsNullOrWhiteSpace(status?.IdentityToken), $"!string.IsNullOrWhiteSpace({nameof(status)}?.{nameof(status.IdentityToken)})");
        // Read before Unlink runs, because the logout request below needs it.
        var idToken = status.IdentityToken;

        await this._publisher.Publish(
            new UnlinkingFromLordatecIdNotification(),
            cancellationToken);

        try
        {
            await this._provisioningApi.DeprovisionAsync(cancellationToken);
        }
        catch (Exception e)
        {
            this._log.WarnFormat(
                e,
                "Could not deprovision agent. This may happen if another agent has been provisioned already");
        }

        // Local unlinking goes ahead whether or not deprovisioning succeeded.
        status.Unlink(logout: true);
        await this._linkStatus.UpsertAsync(status);

        await this._publisher.Publish(
            new UnlinkedFromLordatecIdNotification(),
            cancellationToken);

        this._holder.ClearTokens();

        var url = await this._client.PrepareLogoutAsync(request.RedirectUri, idToken, cancellationToken);
        // Falls back to the plain redirect URI when no logout URL could be prepared.
        return url ?? request.RedirectUri;
    }
}
