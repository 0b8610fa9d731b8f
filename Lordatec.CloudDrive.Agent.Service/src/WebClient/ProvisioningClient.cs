/*
 * Calls the provisioning service's account and agent endpoints through an injected HttpClient,
 * using relative paths resolved against that client's base address. The endpoints post agent
 * messages, prepare data deletion, read account state, provision and deprovision. Each method
 * sends one request, checks the status and maps the JSON reply into agent-side types. Unexpected
 * status codes throw HttpRequestException from EnsureSuccessStatusCode, and malformed replies fail
 * a Check.State. ProvisionAsync alone turns 403 and 409 responses into failure results instead of
 * exceptions. The nested Lazy forwards each call to a ProvisioningClient that it builds from a
 * factory on first use and then reuses.
 */
using System.Net;
using System.Net.Http.Json;
using Lordatec.CloudDrive.Agent.Service.Application;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.WebContracts.Provisioning;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.WebClient;

/// <summary>
///     A client for where the VistaSoft Cloud Drive Agent Service is provisioned or deprovisioned for a given backup
///     contract.
/// </summary>
public sealed class ProvisioningClient : IProvisioningApi, PrepareAllDataDeletionHandler.IPrepareAllDataDeletion,
                                          ApplicationStateCloudPublisher.INotifyAgentMessage
{
    /// <summary>
    /// Supplied from outside and never disposed by this class.
    /// </summary>
    private readonly HttpClient _httpClient;

    public ProvisioningClient(HttpClient httpClient)
    {
        this._httpClient = httpClient;
    }

    /// <summary>
    /// Projects each message to an AgentMessage of content and timestamp and sends them as an
    /// array. An empty list still sends a request with an empty array. Any non-success status
    /// throws.
    /// </summary>
    public async Task NotifyMessageAsync(IReadOnlyList<ApplicationStateCloudPublisher.Message> messages,
                                         CancellationToken cancellationToken)
    {
        HttpResponseMessage response = await this._httpClient.PostAsJsonAsync("account/agent-messages",
                                           new AgentMessagesBody
                                           {
                                               Messages = messages.Select(m => new AgentMessage(m.Content, m.Timestamp))
                                                                  .ToArray()
                                           }, cancellationToken);

        response.EnsureSuccessStatusCode();
    }

    #region PrepareAllDataDeletionHandler.IPrepareAllDataDeletion

    public async Task<Guid> PrepareAgentDataDeletion(CancellationToken ct)
    {
        // The POST has no body; the service is expected to answer with the deletion UID.
        HttpResponseMessage response = await this._httpClient.PostAsync("account/prepare-delete", content: null, ct);
        response.EnsureSuccessStatusCode();
        // Only 201 Created is accepted, so other 2xx codes pass EnsureSuccessStatusCode and then
        // fail this check.
        Check.State(response.StatusCode == HttpStatusCode.Created, $"Expected HTTP status code '{HttpStatusCode.Created}'");

        // The body is a bare JSON string, not an object. A JSON null gives a null uid, which
        // Guid.TryParse rejects, so the next check fails.
        string uid = (await response.Content.ReadFromJsonAsync<string>(ct))!;
        Check.State(Guid.TryParse(uid, out Guid guid), $"Cannot parse deletion UID: '{uid}'");

        return guid;
    }

    #endregion

    /// <summary>
    /// Maps the reply's subscription status one to one onto the agent's enum and decodes the
    /// optional Base64 encryption key.
    /// </summary>
    public async Task<(AgentSubscriptionStatus subscriptionStatus, byte[]? encryptionKey)>
        GetAccountStateAsync(CancellationToken cancellationToken)
    {
        HttpResponseMessage response =
            await _httpClient.GetAsync("account/state", cancellationToken);
        response.EnsureSuccessStatusCode();

        AccountStateReply? reply = await response.Content.ReadFromJsonAsync<AccountStateReply>(cancellationToken);
        // A literal JSON null body deserializes to null and is rejected here.
        Check.State(reply != null, "reply != null");

        // A status value outside None, Active and Unknown throws ArgumentOutOfRangeException
        // instead of being guessed.
        AgentSubscriptionStatus subscriptionStatus = reply.SubscriptionStatus switch
        {
            SubscriptionStatus.None    => AgentSubscriptionStatus.None,
            SubscriptionStatus.Active  => AgentSubscriptionStatus.Active,
            SubscriptionStatus.Unknown => AgentSubscriptionStatus.Unknown,
            _                          => throw new ArgumentOutOfRangeException(),
        };

        // A null key stays null. A malformed Base64 string throws FormatException from
        // Convert.FromBase64String.
        byte[]? encryptionKey = (reply.EncryptionKey is null) ?
                                    null :
                                    Convert.FromBase64String(reply.EncryptionKey);

        return (subscriptionStatus, encryptionKey);
    }

    /// <summary>
    /// Sends the public key as Base64 and the version in its string form, so Version(1,2,3) goes as
    /// "1.2.3".
    /// </summary>
    public async Task<ProvisionAgentResult> ProvisionAsync(byte[] recipientPublicKey,
                                                           Guid localVistaSoftDataUid,
                                                           Version localVistaSoftVersion,
                                                           CancellationToken cancellationToken)
    {
        HttpResponseMessage response = await this._httpClient.PostAsJsonAsync("provision-agent",
                                           new ProvisionAgentBody
                                           {
                                               RecipientPublicKey =
                                                   Convert.ToBase64String(recipientPublicKey),
                                               LocalVistaSoftDataUid = localVistaSoftDataUid,
                                               LocalVistaSoftVersion = localVistaSoftVersion.ToString(),
                                           }, cancellationToken);

        // Known failure codes are inspected before EnsureSuccessStatusCode so that business
        // failures become results and not exceptions.
        switch (response.StatusCode)
        {
            case HttpStatusCode.Forbidden:
            {
                SubscriptionError? error =
                    await response.Content.ReadFromJsonAsync<SubscriptionError>(cancellationToken);

                // A 403 whose body has a missing or unrecognised Kind, or is JSON null, reaches
                // the break and then EnsureSuccessStatusCode, which throws.
                switch (error?.Kind)
                {
                    // Missing subscription info reports status None, and an inactive subscription
                    // reports Unknown.
                    case SubscriptionErrorKind.SubscriptionInfoMissing:
                        return ProvisionAgentResult.SubscriptionFailure(AgentSubscriptionStatus.None);
                    case SubscriptionErrorKind.SubscriptionIsInactive:
                        return ProvisionAgentResult.SubscriptionFailure(AgentSubscriptionStatus.Unknown);
                }

                break;
            }
            case HttpStatusCode.Conflict:
            {
                // The raw body text, unparsed, becomes the failure message.
                string otherError = await response.Content.ReadAsStringAsync(cancellationToken);
                return ProvisionAgentResult.OtherFailure(otherError);
            }
        }

        response.EnsureSuccessStatusCode();

        // The null-forgiving operator applies to the task, not the result, so the reply can still
        // be null and is checked next.
        ProvisionAgentReply? reply =
            await response.Content.ReadFromJsonAsync<ProvisionAgentReply>(cancellationToken)!;
        Check.State(reply != null, "reply != null");

        // The Version constructor throws on a malformed version string instead of failing a state
        // check.
        return ProvisionAgentResult.Success(reply.VistaSoftDataUid, new Version(reply.VistaSoftVersion));
    }

    public async Task DeprovisionAsync(CancellationToken ct)
    {
        // Sends an empty POST and checks only for success; no reply body is read.
        HttpResponseMessage response = await this._httpClient.PostAsync("deprovision-agent", content: null, ct);
        response.EnsureSuccessStatusCode();
    }


    #region Nested type: Lazy

#pragma warning disable 612 // This class is intentionally including obsolete members!
    /// <summary>
    /// Postpones resolving the typed ProvisioningClient, and with it its HttpClient, until the
    /// first method call. The same instance then serves every later call on this Lazy.
    /// </summary>
    public sealed class Lazy : IProvisioningApi, PrepareAllDataDeletionHandler.IPrepareAllDataDeletion,
                               ApplicationStateCloudPublisher.INotifyAgentMessage
    {
        private readonly Func<ProvisioningClient> _factory;
        private          ProvisioningClient?      _client;


        public Lazy(Func<ProvisioningClient> factory)
        {
            this._factory = factory;
        }

        /// <summary>
        /// The factory runs on the first access, and the cached client is returned on later
        /// accesses.
        /// </summary>
        private ProvisioningClient Client => this._client ??= this._factory();

        public Task
            NotifyMessageAsync(IReadOnlyList<ApplicationStateCloudPublisher.Message> messages,
                               CancellationToken cancellationToken)
            => this.Client.NotifyMessageAsync(messages, cancellationToken);

        public Task<Guid>
            PrepareAgentDataDeletion(CancellationToken ct) => this.Client.PrepareAgentDataDeletion(ct);

        public Task<(AgentSubscriptionStatus subscriptionStatus, byte[]? encryptionKey)>
            GetAccountStateAsync(CancellationToken cancellationToken) =>
                this.Client.GetAccountStateAsync(cancellationToken);

        public Task<ProvisionAgentResult> ProvisionAsync(byte[] recipientPublicKey,
                                                         Guid localVistaSoftDataUid,
                                                         Version localVistaSoftVersion,
                                                         CancellationToken cancellationToken) =>
            this.Client.ProvisionAsync(recipientPublicKey, localVistaSoftDataUid, localVistaSoftVersion,
                                       cancellationToken);

        public Task DeprovisionAsync(CancellationToken ct) => this.Client.DeprovisionAsync(ct);
    }
#pragma warning restore 612
    #endregion
}
