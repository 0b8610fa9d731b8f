/*
 * Provisions this agent with the remote provisioning API once the user is logged in but not yet
 * provisioned. It loads the link status and the stored recipient key, reads the local VistaSoft
 * data id and version, and sends them with the public key. If the API throws, the agent is
 * unlinked and logged out locally and a logout URL is returned. An error message or a non-Active
 * subscription is returned as a failure. An Active result links the status, saves it and publishes
 * LinkedToLordatecIdNotification.
 */
using MediatR;
using Lordatec.CloudDrive.Agent.Service.Cryptography;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class ProvisionAgentHandler : IRequestHandler<ProvisionAgentRequest, ProvisionAgentResponse>
{
    private readonly TokenHolder _tokenHolder;
    private readonly IRepository<LinkStatus> _linkStatus;
    private readonly IRepository<StoredPrivateKey> _recipientKeys;
    private readonly IPublisher _publisher;
    private readonly ILordatecIdClient _client;
    private readonly IProvideVistaSoftInfo _vistaSoftInfo;
    private readonly IProvisioningApi _provisioningApi;

    public ProvisionAgentHandler(
        TokenHolder tokenHolder,
        IRepository<LinkStatus> linkStatus,
        IRepository<StoredPrivateKey> recipientKeys,
        IPublisher publisher,
        ILordatecIdClient client,
        IProvideVistaSoftInfo vistaSoftInfo,
        IProvisioningApi provisioningApi)
    {
        this._tokenHolder = tokenHolder;
        this._linkStatus = linkStatus;
        this._recipientKeys = recipientKeys;
        this._publisher = publisher;
        this._client = client;
        this._vistaSoftInfo = vistaSoftInfo;
        this._provisioningApi = provisioningApi;
    }

    public async Task<ProvisionAgentResponse> Handle(
        ProvisionAgentRequest request,
        CancellationToken cancellationToken)
    {
        var linkStatus = await this._linkStatus.GetAsync("1");

        // Both checks must pass before any remote call: provisioning requires a logged-in link
        // status that is not yet provisioned.
        Check.State(linkStatus?.IsLoggedIn is true, $"{nameof(linkStatus)}?.{nameof(linkStatus.IsLoggedIn)} == true");
        Check.State(!linkStatus.Provisioned, $"!{nameof(linkStatus)}.{nameof(linkStatus.Provisioned)}");

        var recipientKeys = await this._recipientKeys.GetAsync("Recipient");
        Check.State(recipientKeys?.PublicKey is not null, $"{nameof(recipientKeys)}.{nameof(recipientKeys.PublicKey)} != null");
        var configInfo = this._vistaSoftInfo.GetVistaSoftInfo();
        Check.State(configInfo.LocalDataUid is not null, $"{nameof(configInfo)}.{nameof(configInfo.LocalDataUid)} != null");
        Check.State(configInfo.LocalVersion is not null, $"{nameof(configInfo)}.{nameof(configInfo.LocalVersion)} != null");

        ProvisionAgentResult result;
        try
        {
            result = await this._provisioningApi.ProvisionAsync(
                recipientKeys.PublicKey,
                configInfo.LocalDataUid.Value,
                configInfo.LocalVersion,
                cancellationToken);
        }
        catch (Exception e)
        {
            // The identity token is read before Unlink changes the status, because
            // PrepareLogoutAsync below needs it.
            var idToken = linkStatus.IdentityToken;
            linkStatus.Unlink(logout: true);
            this._tokenHolder.ClearTokens();
            await this._linkStatus.UpsertAsync(linkStatus);

            // Uses CancellationToken.None, so the logout URL is still requested even if the
            // request has been cancelled.
            var url = await this._client.PrepareLogoutAsync(request.IndexUri, idToken, CancellationToken.None);
            return ProvisionAgentResponse.Failed(e, url);
        }

        // An error message from the API is returned with no logout URL, and the link status is
        // neither changed nor saved.
        if (!string.IsNullOrEmpty(result.ErrorDetails))
        {
            return ProvisionAgentResponse.Failed(result.ErrorDetails, null);
        }

        // For a non-Active subscription, FailLink records the subscription status and the returned
        // VistaSoft data, and the status is saved so the failure persists. The status is then
        // passed back to the caller.
        if (result.SubscriptionStatus is not AgentSubscriptionStatus.Active)
        {
            linkStatus.UpdateSubscriptionStatus(result.SubscriptionStatus);
            linkStatus.FailLink(result.VistaSoftDataUid, result.VistaSoftVersion);
            await this._linkStatus.UpsertAsync(linkStatus);

            return ProvisionAgentResponse.SubscriptionFailure(result.SubscriptionStatus);
        }

        // WasSuccess is true exactly when the status is Active, which the branch above ensures. It
        // also tells the compiler that VistaSoftDataUid and VistaSoftVersion are non-null.
        Check.State(result.WasSuccess, nameof(result.WasSuccess));
        linkStatus.Link(result.VistaSoftDataUid.Value, result.VistaSoftVersion);
        await this._linkStatus.UpsertAsync(linkStatus);

        // Published only after the linked status has been saved.
        await this._publisher.Publish(
            new LinkedToLordatecIdNotification { LinkStatus = linkStatus },
            cancellationToken);

        return ProvisionAgentResponse.Success();
    }
}
