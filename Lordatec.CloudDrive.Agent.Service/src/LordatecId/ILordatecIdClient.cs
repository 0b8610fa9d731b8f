using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Results;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

/// <summary>
/// Describes the part of the Lordatec ID client that is needed by client classes other than <see cref="ILordatecIdAuthenticationService" />.
/// Any class that implements this interface should have a name that reflects its unique purpose.
/// </summary>
public interface ILordatecIdClient
{
	/// <summary>
	/// Preloads the authorization endpoint.
	/// </summary>
	/// <param name="redirectUri">The redirect URI of the requesting web server.</param>
	/// <returns>The discovered authorization endpoint.</returns>
	Task<string> PrepareLoginAsync(string redirectUri, CancellationToken cancellationToken = default);

	/// <summary>
	/// Preloads the authorization endpoint.
	/// </summary>
	/// <returns>The discovered authorization endpoint.</returns>
	Task<string> PrepareLoginAsync(Parameters parameters, CancellationToken cancellationToken = default);

	/// <summary>
	/// Validates the authorization response.
	/// </summary>
	/// <param name="fullUrl">The URL the user was redirected to during login.</param>
	/// <param name="state">The state parameter.</param>
	/// <returns>A <see cref="LoginResult" />.</returns>
	Task<LoginResult> ProcessResponseAsync(string fullUrl, string state, CancellationToken cancellationToken = default);

	/// <summary>
	/// The token endpoint returned an access token when logging in with a refresh token.
	/// </summary>
	/// <param name="refreshToken">Refresh token.</param>
	/// <returns>A new set of tokens. See <see cref="RefreshTokenResult" /></returns>
	Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default);

	/// <summary>
	/// Preloads the end session endpoint.
	/// </summary>
	/// <param name="redirectUri">The redirect URI of the requesting web server.</param>
	/// <param name="idToken">The ID token.</param>
	/// <returns>The discovered end session endpoint.</returns>
	Task<string> PrepareLogoutAsync(string redirectUri, string idToken, CancellationToken cancellationToken = default);
}
