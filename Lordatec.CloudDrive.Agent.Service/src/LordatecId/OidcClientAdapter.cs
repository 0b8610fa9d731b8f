/*
 * Adapts one OidcClient, built once from the configured options, to login, refresh and logout
 * calls. A login takes two calls in order: PrepareLoginAsync stores the authorize state under its
 * state value and returns the start URL, then ProcessResponseAsync looks that state up to finish
 * the response. Preparing login and logout URLs turns HTTP failures, direct or wrapped one level,
 * into a logged warning and a null result; other errors propagate.
 */
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using Duende.IdentityModel.OidcClient.Results;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using ILogger = Lordatec.Framework.Common.Logging.ILogger;
using ILoggerFactory = Microsoft.Extensions.Logging.ILoggerFactory;


namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public sealed class OidcClientAdapter : ILordatecIdClient
    {
        private readonly IOptions<LordatecIdOptions> _options;
        private readonly ILogger _log;
        private readonly OidcClient _client;
        /// <summary>
        /// Accessed by concurrent calls, so both reads and writes happen under a lock; entries are
        /// keyed by the state value sent in the authorize URL.
        /// </summary>
        private readonly Dictionary<string, AuthorizeState> _authorizeStates = [];

        public OidcClientAdapter(IOptions<LordatecIdOptions> options, Lordatec.CloudDrive.Agent.Common.Logging.ILogger<OidcClientAdapter> log, ILoggerFactory msLoggerFactory)
        {
            _options = options;
            _log = log;
            _client = Create(msLoggerFactory);
        }

        private OidcClient Create(ILoggerFactory msLoggerFactory)
        {
            LordatecIdOptions options = _options.Value;
            return new OidcClient(new OidcClientOptions
                                  {
                                      Authority = options.Url + options.Params,
                                      ClientId = options.ClientId,
                                      ClientSecret = options.ClientSecret,
                                      RedirectUri = null,
                                      PostLogoutRedirectUri = null,
                                      Scope = null,
                                      RefreshDiscoveryDocumentForLogin = true,
                                      RefreshDiscoveryOnSignatureFailure = true,
                                      LoggerFactory = msLoggerFactory
                                  });
        }

        public async Task<string?> PrepareLoginAsync(string redirectUri, CancellationToken cancellationToken = default)
        {
            Parameters parameters = [];
            parameters.Add("redirect_uri", redirectUri);
            // The default login asks only for the openid and profile scopes; the deletion flow
            // passes a wider scope through the other overload.
            parameters.Add("scope", "openid profile");
            string? result = await PrepareLoginAsync(parameters, cancellationToken);
            return result;
        }

        public async Task<string?> PrepareLoginAsync(Parameters parameters, CancellationToken cancellationToken = default)
        {
            // The redirect URI must be among the parameters because it is copied onto the stored
            // state below.
            string? redirectUri = parameters["redirect_uri"].FirstOrDefault();
            Check.Argument(redirectUri != null, "redirectUri != null");

            try
            {
                AuthorizeState authorizeState = await _client.PrepareLoginAsync(parameters, cancellationToken);
                // Stored on the state so that later response processing uses the same redirect URI
                // the start URL was built with.
                authorizeState.RedirectUri = redirectUri;
                lock (_authorizeStates)
                {
                    // A repeated state value overwrites the earlier entry instead of throwing.
                    _authorizeStates[authorizeState.State] = authorizeState;
                }

                return authorizeState.StartUrl;
            }
            catch (Exception ex)
            {
                // Matches an HttpRequestException itself or one held directly in InnerException;
                // deeper nesting is rethrown with its original stack trace.
                if (ex is HttpRequestException or { InnerException: HttpRequestException })
                {
                    _log.Warn("Unexpected response received from the SSO service while getting a login URL", ex);
                    return null;
                }
                throw;
            }
        }

        public Task<LoginResult> ProcessResponseAsync(string fullUrl, string state, CancellationToken cancellationToken = default)
        {
            AuthorizeState authorizeState;
            lock (_authorizeStates)
            {
                // A callback whose state was not produced by PrepareLoginAsync on this instance
                // fails here.
                Check.State(_authorizeStates.TryGetValue(state, out AuthorizeState? outAuthorizeState), "No corresponding data found for specified state");
                authorizeState = outAuthorizeState!;
            }
            return _client.ProcessResponseAsync(fullUrl, authorizeState, cancellationToken: cancellationToken);
        }

        public Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
        {
            return _client.RefreshTokenAsync(refreshToken, cancellationToken: cancellationToken);
        }

        public async Task<string?> PrepareLogoutAsync(string redirectUri, string idToken, CancellationToken cancellationToken = default)
        {
            // The redirect is set on the shared client options, so it stays in effect for later
            // logout calls until the next call replaces it.
            _client.Options.PostLogoutRedirectUri = redirectUri;

            try
            {
                string url = await _client.PrepareLogoutAsync(new LogoutRequest
                                                              {
                                                                  IdTokenHint = idToken,
                                                                  BrowserDisplayMode = DisplayMode.Hidden
                                                              }, cancellationToken);
                return url;
            }
            catch (Exception ex)
            {
                if (ex is HttpRequestException or { InnerException: HttpRequestException })
                {
                    _log.Warn("Unexpected response received from the SSO service while getting a logout URL", ex);
                    return null;
                }
                throw;
            }
        }
    }
}
