/*
 * Turns HTTP 401 and 403 responses into unlinking the agent from its account.
 * CreateDelegatingHandler wraps an inner handler once. The wrapper lets every response pass
 * through unchanged, but on 401 or 403 it extracts an optional numeric failure cause from a 403
 * body and calls TriggerUnlink without waiting for it. TriggerUnlink sends a Request through
 * scopes.SendAsync. Handler then loads the link status stored under "1" and, unless the agent is
 * unlinked or over quota, publishes the unlinking notification, unlinks, saves, publishes the
 * unlinked notification and clears the tokens when a logout is needed.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.WebContracts.AgentAuthorization;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using System.Runtime.CompilerServices;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class AuthenticationFailureHandler(
        IServiceScopeFactory scopes,
        ILogger<AuthenticationFailureHandler> log)
{
    /// <summary>
    /// Keyed weakly by the inner handler, so each inner handler gets one wrapper and its entry
    /// disappears once that handler is collected.
    /// </summary>
    private readonly ConditionalWeakTable<HttpMessageHandler, HttpMessageHandler> _handlerCache = [];
    private readonly object _lock = new();

    private ILogger<AuthenticationFailureHandler> Log { get; } = log;

    public HttpMessageHandler CreateDelegatingHandler(HttpMessageHandler handler)
    {
        // The lock makes the lookup and insert one step, so two concurrent callers cannot build
        // two wrappers for the same inner handler.
        lock (_lock)
        {
            if (_handlerCache.TryGetValue(handler, out var cachedHandler))
                return cachedHandler;

            HttpMessageHandler delegatingHandler = new DelegatingHandler(this) { InnerHandler = handler };
            _handlerCache.AddOrUpdate(handler, delegatingHandler);
            return delegatingHandler;
        }
    }

    /// <summary>
    /// The caller does not await this, so the HTTP response returns before unlinking finishes. Any
    /// failure is only logged here.
    /// </summary>
    private async void TriggerUnlink(AuthorizationFailureCause? failureCauses)
    {
        try
        {
            await scopes.SendAsync(new Request(failureCauses));
        }
        catch (Exception ex)
        {
            Log.Error("Failed while uploading.", ex);
        }
    }

    /// <summary>
    /// Logout is needed when the cause is unknown, which covers every 401 and any 403 whose body is
    /// not an integer, or when any of the three flags is set. For example,
    /// CloudAgentSubscriptionInvalid alone gives false, so the agent unlinks but keeps its tokens.
    /// </summary>
    private static bool NeedLogout(AuthorizationFailureCause? causes) =>
        !causes.HasValue ||
        causes.Value.HasFlag(AuthorizationFailureCause.AccessTokenInvalid) ||
        causes.Value.HasFlag(AuthorizationFailureCause.AccountInvalid) ||
        causes.Value.HasFlag(AuthorizationFailureCause.TrialPeriodExpired);

    public sealed class Request(AuthorizationFailureCause? failureCauses) : IRequest
    {
        public AuthorizationFailureCause? FailureCauses { get; } = failureCauses;
    }

    public sealed class Handler(IRepository<LinkStatus> linkStatus, TokenHolder holder, IPublisher publisher) : IRequestHandler<Request>
    {
        public async Task Handle(Request request, CancellationToken cancellationToken)
        {
            var status = await linkStatus.GetAsync("1");
            // An agent that is not linked, or has no stored status, is left alone.
            if (status?.IsLinked != true)
                return;

            if (request.FailureCauses.HasValue)
            {
                var causes = request.FailureCauses.Value;

                // This check runs first, so AgentQuotaExceeded skips unlinking even when other
                // flags are also set.
                if (causes.HasFlag(AuthorizationFailureCause.AgentQuotaExceeded))
                    return;
                if (causes.HasFlag(AuthorizationFailureCause.CloudAgentSubscriptionInvalid))
                    status.UpdateSubscriptionStatus(AgentSubscriptionStatus.None);
            }

            var logout = NeedLogout(request.FailureCauses);
            // The order is fixed: listeners hear about unlinking before the state changes, hear it
            // is done only after the status is saved, and tokens are cleared last.
            await publisher.Publish(new UnlinkingFromLordatecIdNotification(), cancellationToken);
            status.Unlink(logout);
            await linkStatus.UpsertAsync(status);
            await publisher.Publish(new UnlinkedFromLordatecIdNotification(), cancellationToken);

            if (logout)
                holder.ClearTokens();
        }
    }

    private sealed class DelegatingHandler(AuthenticationFailureHandler parent) : System.Net.Http.DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request: request, cancellationToken).ConfigureAwait(false);

            if (response.StatusCode is not (HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden))
                return response;

            AuthorizationFailureCause? causes = null;
            // Only Forbidden bodies are parsed, and any integer is cast to the flags value without
            // validation. A body of "4", for instance, yields (AuthorizationFailureCause)4.
            if (response.StatusCode == HttpStatusCode.Forbidden &&
                int.TryParse(await response.Content.ReadAsStringAsync(cancellationToken), out var value))
                causes = (AuthorizationFailureCause)value;

            parent.TriggerUnlink(causes);

            return response;
        }
    }
}
