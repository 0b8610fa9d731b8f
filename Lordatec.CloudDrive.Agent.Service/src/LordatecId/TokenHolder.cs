/*
 * Keeps the current access and refresh tokens in memory and attaches the access token to outgoing
 * HTTP requests through a cached delegating handler for each inner handler. When a request gets a
 * 401, the handler asks the holder to refresh. Refreshes run one at a time, and a token that
 * another caller already refreshed is reused. The new token pair is stored in memory and written
 * to the link status in a new service scope without waiting.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using Duende.IdentityModel.OidcClient.Results;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework.Common;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class TokenHolder
{
    private readonly IServiceScopeFactory _scopes;
    /// <summary>
    /// Guards reads and writes of AccessToken and RefreshToken; it is never held across an await.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Allows only one refresh at a time, so concurrent 401s lead to a single token request.
    /// </summary>
    private readonly AsyncLock _refreshLock = new();

    /// <summary>
    /// Keys are held weakly, so a cached wrapper does not keep its inner handler alive, and the
    /// same inner handler always gets the same wrapper.
    /// </summary>
    private readonly ConditionalWeakTable<HttpMessageHandler, HttpMessageHandler> _handlerCache = new();
    private readonly ILordatecIdClient _refreshTokenClient;
    private readonly ILogger<TokenHolder> _log;

    public TokenHolder(
        ILordatecIdClient refreshTokenClient,
        IServiceScopeFactory scopes,
        ILogger<TokenHolder> log)
    {
        this._scopes = scopes;
        this._refreshTokenClient = refreshTokenClient;
        this._log = log;
    }

    public string? AccessToken { get; private set; }
    public string? RefreshToken { get; private set; }

    private string? GetAccessToken()
    {
        lock (this._lock)
        {
            return this.AccessToken;
        }
    }

    /// <summary>
    /// Returns the wrapper for this inner handler, creating and caching it on first use. The lock
    /// keeps the check and the add together so two callers cannot get different wrappers.
    /// </summary>
    public HttpMessageHandler CreateDelegatingHandler(HttpMessageHandler handler)
    {
        lock (this._lock)
        {
            if (this._handlerCache.TryGetValue(handler, out var cached))
            {
                return cached;
            }

            var newHandler = new RefreshTokenDelegatingHandler(this)
            {
                InnerHandler = handler
            };
            this._handlerCache.AddOrUpdate(handler, newHandler);
            return newHandler;
        }
    }

    /// <summary>
    /// Both tokens must be non-blank. They are replaced together under the lock, so callers that
    /// take the lock never see a mixed pair.
    /// </summary>
    public void SetTokens(
        string accessToken,
        string refreshToken)
    {
        Check.ArgumentNotNullOrWhitespace(accessToken);
        Check.ArgumentNotNullOrWhitespace(refreshToken);

        lock (this._lock)
        {
            this.AccessToken = accessToken;
            this.RefreshToken = refreshToken;
        }
    }

    public void ClearTokens()
    {
        lock (this._lock)
        {
            this.AccessToken = null;
            this.RefreshToken = null;
        }
    }

    private async Task<string?> RefreshTokensAsync(
        string invalidAccessToken,
        CancellationToken cancellationToken)
    {
        // Fast path: if the current token differs from the one that failed, it was already
        // refreshed or cleared. The current value is returned without waiting, which is null if it
        // was cleared.
        lock (this._lock)
        {
            if (this.AccessToken != invalidAccessToken)
            {
                // token already refreshed, reuse it
                return this.AccessToken;
            }
        }

        using var _ = await this._refreshLock.EnterAsync();
        cancellationToken.ThrowIfCancellationRequested();
        string? refreshToken;
        // Checked again after taking the refresh lock, since another refresh may have finished
        // while this caller waited.
        lock (this._lock)
        {
            if (this.AccessToken != invalidAccessToken)
            {
                return this.AccessToken;
            }

            refreshToken = this.RefreshToken;
        }

        // With no refresh token, for example after ClearTokens, no refresh is attempted; returning
        // null makes the handler pass on the original 401.
        if (string.IsNullOrWhiteSpace(refreshToken))
        {
            return null;
        }

        // Uses CancellationToken.None so that one caller's cancellation does not abandon a refresh
        // that has already started.
        var refreshTokenResult = await this._refreshTokenClient.RefreshTokenAsync(refreshToken, CancellationToken.None);
        if (refreshTokenResult.IsError)
        {
            this._log.ErrorFormat(
                $"Failed on {nameof(this.RefreshTokensAsync)}: {{0}} - {{1}}",
                refreshTokenResult.Error,
                refreshTokenResult.ErrorDescription);
            return null;
        }

        var accessToken = refreshTokenResult.AccessToken;
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            this._log.ErrorFormat(
                $"Failed on {nameof(this.RefreshTokensAsync)}: Did not receive an access token.");
            return null;
        }

        // Example: a response with a new access token but no refresh token keeps the old refresh
        // token, so later refreshes still work.
        var newRefreshToken = refreshTokenResult.RefreshToken;
        if (string.IsNullOrWhiteSpace(newRefreshToken))
        {
            this._log.DebugFormat(
                "Received empty refresh token, previous one will be reused");
            newRefreshToken = refreshToken;
        }

        lock (this._lock)
        {
            this.AccessToken = accessToken;
            this.RefreshToken = newRefreshToken;
        }

        // PersistTokens is async void and not awaited, so the new token is returned before it is
        // saved; any failure there is only logged.
        this.PersistTokens(accessToken, refreshTokenResult.IdentityToken, newRefreshToken);

        return accessToken;
    }

    private async void PersistTokens(
        string accessToken,
        string identityToken,
        string refreshToken)
    {
        try
        {
            await this._scopes.RunInNewScopeAsync<IRepository<LinkStatus>>(
                linkStatus =>
                    PersistRefreshedTokens(accessToken, identityToken, refreshToken, linkStatus));
        }
        catch (Exception e)
        {
            this._log.ErrorFormat(e, "Could not update persisted offline tokens");
        }
    }

    /// <summary>
    /// Requires an existing link status under key "1". Otherwise the check throws, and
    /// PersistTokens catches and logs the error.
    /// </summary>
    private static async Task PersistRefreshedTokens(
        string accessToken,
        string identityToken,
        string refreshToken,
        IRepository<LinkStatus> linkStatus)
    {
        var status = await linkStatus.GetAsync("1");

        Check.State(status != null, "status != null");
        status.RefreshTokens(accessToken, identityToken, refreshToken);

        await linkStatus.UpsertAsync(status);
    }

    private sealed class RefreshTokenDelegatingHandler : DelegatingHandler
    {
        private const string AccessTokenType = "Bearer";
        private readonly TokenHolder _tokenHolder;

        public RefreshTokenDelegatingHandler(TokenHolder tokenHolder)
        {
            this._tokenHolder = tokenHolder;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var accessToken = this._tokenHolder.GetAccessToken();
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }

            request.Headers.Authorization = new AuthenticationHeaderValue(AccessTokenType, accessToken);

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            // Passes the rejected token so the holder can tell whether it has already been
            // replaced.
            var refreshedAccessToken = await this._tokenHolder.RefreshTokensAsync(
                accessToken,
                cancellationToken);

            if (string.IsNullOrWhiteSpace(refreshedAccessToken))
            {
                return response;
            }

            // The 401 response is disposed before the same request message is sent again with the
            // new header. The retry's response is returned even if it is another 401.
            response.Dispose();

            request.Headers.Authorization =
                new AuthenticationHeaderValue(AccessTokenType, refreshedAccessToken);

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
