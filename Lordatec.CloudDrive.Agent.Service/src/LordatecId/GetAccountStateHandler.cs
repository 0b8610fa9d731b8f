/*
 * Answers an account state query for a logged-in user by asking the provisioning API. The first
 * time a recipient public key comes back, the link status records cloud data, is saved, and a
 * setup change is published. Any failure unlinks and logs out locally, clears the held tokens,
 * saves, and returns the error with a logout URL.
 */
using Lordatec.CloudDrive.Common.Documents;


namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public sealed class GetAccountStateHandler : IRequestHandler<GetAccountStateRequest, GetAccountStateResponse>
    {
        private readonly TokenHolder _tokenHolder;
        private readonly IRepository<LinkStatus> _linkStatus;
        private readonly ILordatecIdClient _client;
        private readonly IProvisioningApi _provisioningApi;
        private readonly IPublisher _publisher;

        public GetAccountStateHandler(TokenHolder tokenHolder, IRepository<LinkStatus> linkStatus, ILordatecIdClient client, IProvisioningApi provisioningApi, IPublisher publisher)
        {
            _tokenHolder = tokenHolder;
            _linkStatus = linkStatus;
            _client = client;
            _provisioningApi = provisioningApi;
            _publisher = publisher;
        }

        public async Task<GetAccountStateResponse> Handle(GetAccountStateRequest request, CancellationToken cancellationToken)
        {
            LinkStatus? linkStatus = await _linkStatus.GetAsync(LinkStatus.DefaultId);
            // Check.State fails the request before any server call unless the stored document
            // exists and holds an email plus all three tokens.
            Check.State(linkStatus?.IsLoggedIn ?? false, "User is not logged in");

            try
            {
                (AgentSubscriptionStatus subscriptionState, byte[]? recipientPublicKey) = await _provisioningApi.GetAccountStateAsync(cancellationToken);

                // NotifyHasCloudData returns true only on the first change to having cloud data,
                // so the save and the notification happen once, not on every query that returns a
                // key.
                if (recipientPublicKey != null && linkStatus.NotifyHasCloudData())
                {
                    await _linkStatus.UpsertAsync(linkStatus);
                    await _publisher.Publish(new SetupStateChangedNotification(), cancellationToken);
                }

                return GetAccountStateResponse.Success(subscriptionState, recipientPublicKey);

            }
            catch (Exception e)
            {
                // If it failed to reach the server, the link might be removed from the backend
                EncryptedToken idToken = linkStatus.IdentityToken;
                // The identity token is read before this call because Unlink logs out and resets
                // it to empty, and the logout URL still needs it as a hint.
                linkStatus.Unlink();
                _tokenHolder.ClearTokens();
                await _linkStatus.UpsertAsync(linkStatus);
                // The logout URL redirects back to the request's IndexUri and is null when the SSO
                // service cannot be reached over HTTP.
                string? logoutUrl = await _client.PrepareLogoutAsync(request.IndexUri, idToken);
                return GetAccountStateResponse.Failed(e, logoutUrl);
            }
        }
    }
}
