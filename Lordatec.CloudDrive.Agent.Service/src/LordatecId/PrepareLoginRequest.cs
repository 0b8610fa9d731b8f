/*
 * MediatR request carrying the URI to return to after single sign-on; the constructor checks that
 * the value is not null.
 */
using Lordatec.Framework;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class PrepareLoginRequest : IRequest<PrepareLoginResponse>
{
    public PrepareLoginRequest(string ssoCompleteUri)
    {
        Check.ArgumentNotNull(ssoCompleteUri, "RedirectUri parameter is required!");

        this.SsoCompleteUri = ssoCompleteUri;
    }

    public string SsoCompleteUri { get; }
}
