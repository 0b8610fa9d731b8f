/*
 * Request to unlink; RedirectUri is passed to logout preparation and is also the fallback result.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class UnlinkFromLordatecIdRequest : IRequest<string>
{
    public UnlinkFromLordatecIdRequest(string redirectUri)
    {
        this.RedirectUri = redirectUri;
    }

    public string RedirectUri { get; }
}
