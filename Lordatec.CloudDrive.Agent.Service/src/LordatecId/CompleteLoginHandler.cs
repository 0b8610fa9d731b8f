/*
 * Completes a Lordatec ID login from an OIDC callback. The client validates the callback URL
 * against the state. Errors come back as OtherLoginError with the OIDC error text. Otherwise a sub
 * claim must be present, and a missing email or an unverified email returns
 * EmailAddressUndefinedOrNotVerified. On success the login is recorded on the link status stored
 * under "1", which is created if absent, the status is saved, and the access and refresh tokens
 * are handed to TokenHolder.
 */
using Duende.IdentityModel.OidcClient;
using MediatR;
using Lordatec.Framework;
using Lordatec.CloudDrive.Common.Documents;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class CompleteLoginHandler(
        TokenHolder tokenHolder,
        IRepository<LinkStatus> linkStatus,
        ILordatecIdClient client) : IRequestHandler<CompleteLoginRequest, CompleteLoginResponse>
{
    private readonly ILordatecIdClient _client = client;
    private readonly TokenHolder _tokenHolder = tokenHolder;
    private readonly IRepository<LinkStatus> _linkStatus = linkStatus;

    public async Task<CompleteLoginResponse> Handle(CompleteLoginRequest request, CancellationToken cancellationToken)
    {
        var loginResult = await _client.ProcessResponseAsync(request.FullUrl, request.State, cancellationToken);

        if (loginResult.IsError)
        {
            return new CompleteLoginResponse
            {
                Result = CompleteLoginResult.OtherLoginError,
                Error = loginResult.Error,
                ErrorDescription = loginResult.ErrorDescription,
            };
        }

        var claims = loginResult.User?.Claims.ToList();
        var sub = claims?.FirstOrDefault(c => c.Type == "sub");
        // A missing or empty sub is enforced through Check.State, not turned into a response
        // result.
        Lordatec.Framework.Check.State(!string.IsNullOrEmpty(sub?.Value), "Received empty Lordatec Identity");

        var email = claims?.FirstOrDefault(c => c.Type == "email")?.Value;

        var emailVerified = claims?.FirstOrDefault(c => c.Type == "email_verified");

        // Only an empty value or exactly "False" counts as unverified; any other non-empty value,
        // such as "True", is accepted.
        if (string.IsNullOrEmpty(emailVerified?.Value) || emailVerified.Value.Equals("False") ||
            string.IsNullOrEmpty(email))
            return new CompleteLoginResponse { Result = CompleteLoginResult.EmailAddressUndefinedOrNotVerified };

        Lordatec.Framework.Check.State(email is not null, "email != null");

        // The first login finds no stored status, so a new LinkStatus is created and saved.
        var linkStatus = await _linkStatus.GetAsync("1") ?? new LinkStatus();
        Lordatec.Framework.Check.State(linkStatus is not null, "linkStatus != null");

        linkStatus!.Login(email!, loginResult.AccessToken, loginResult.IdentityToken, loginResult.RefreshToken);
        await _linkStatus.UpsertAsync(linkStatus);

        // The in-memory tokens are set only after the login has been saved.
        _tokenHolder.SetTokens(loginResult.AccessToken, loginResult.RefreshToken);

        return new CompleteLoginResponse { Result = CompleteLoginResult.Success };
    }
}
