/*
 * On service start, copies the stored access and refresh tokens into the shared TokenHolder when
 * the persisted link status under key "1" is logged in. This lets HTTP calls use those tokens
 * without a new login. A missing or logged-out status leaves the holder empty.
 */
using MediatR;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public class SetTokenOnServiceStartingHandler : INotificationHandler<ServiceStartingNotification>
{
    private readonly TokenHolder _tokenHolder;
    private readonly IRepository<LinkStatus> _linkStatus;

    public SetTokenOnServiceStartingHandler(
        TokenHolder tokenHolder,
        IRepository<LinkStatus> linkStatus)
    {
        this._tokenHolder = tokenHolder;
        this._linkStatus = linkStatus;
    }

    public async Task Handle(
        ServiceStartingNotification notification,
        CancellationToken cancellationToken)
    {
        var linkStatus = await this._linkStatus.GetAsync("1");
        if (linkStatus?.IsLoggedIn is true)
        {
            this._tokenHolder.SetTokens(linkStatus.AccessToken, linkStatus.RefreshToken);
        }
    }
}
