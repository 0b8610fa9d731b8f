/*
 * Handles a login-preparation request using the link status stored under key "1". If that status
 * is already logged in, it reports so without contacting the identity service. Otherwise it asks
 * the identity client for a single sign-on URL built from the request's completion URI.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class PrepareLoginHandler : IRequestHandler<PrepareLoginRequest, PrepareLoginResponse>
{
    private readonly ILordatecIdClient _client;
    private readonly IRepository<LinkStatus> _linkStatus;

    public PrepareLoginHandler(
        ILordatecIdClient client,
        IRepository<LinkStatus> linkStatus)
    {
        this._client = client;
        this._linkStatus = linkStatus;
    }

    public async Task<PrepareLoginResponse> Handle(
        PrepareLoginRequest request,
        CancellationToken cancellationToken)
    {
        var status = await this._linkStatus.GetAsync("1");
        if (status is { IsLoggedIn: true })
        {
            return PrepareLoginResponse.AlreadyLoggedIn();
        }

        var ssoUrl = await this._client.PrepareLoginAsync(request.SsoCompleteUri, cancellationToken);
        // A null URL from the client becomes LoginNotPrepared, so callers must check Result before
        // reading SsoUrl.
        return ssoUrl is not null
            ? PrepareLoginResponse.LoginPrepared(ssoUrl)
            : PrepareLoginResponse.LoginNotPrepared();
    }
}
