/*
 * Holds the OIDC callback state, full callback URL and redirect URI; the login handler reads only
 * State and FullUrl.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class CompleteLoginRequest(string state, string fullUrl, string redirectUri)
    : IRequest<CompleteLoginResponse>
{
    public string State { get; } = state;

    public string FullUrl { get; } = fullUrl;

    public string RedirectUri { get; } = redirectUri;
}
