/*
 * Deletes the agent's cloud data after a fresh OIDC round trip. It publishes the unlinking
 * notification first, then processes the callback to get an access token. Next it calls
 * IDeleteAllAgentData with the deletion id and that token. Finally it marks the link status stored
 * under "1" with DeleteCloudData, saves it and publishes the unlinked notification.
 */
using System;
using MediatR;
using Lordatec.Framework;
using Duende.IdentityModel.OidcClient;
using Lordatec.CloudDrive.Common.Documents;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public class DeleteAllDataHandler(
        DeleteAllDataHandler.IDeleteAllAgentData client,
        IRepository<LinkStatus> linkStatus,
        IPublisher publisher,
        ILordatecIdClient clientAdapter)
    : IRequestHandler<DeleteAllDataRequest>
{
    private readonly ILordatecIdClient _clientAdapter = clientAdapter;
    private readonly IDeleteAllAgentData _client = client;
    private readonly IRepository<LinkStatus> _linkStatus = linkStatus;
    private readonly IPublisher _publisher = publisher;

    public interface IDeleteAllAgentData
    {
        Task DeleteAgentDataAsync(Guid deletionUid, string accessToken,
                                  CancellationToken ct);
    }

    public async Task Handle(DeleteAllDataRequest request, CancellationToken ct)
    {
        await _publisher.Publish(new UnlinkingFromLordatecIdNotification(), ct);
        var result = await _clientAdapter.ProcessResponseAsync(request.FullUrl,
                                                               request.State,
                                                               ct);
        // The unlinking notification has already gone out by now, so an OIDC error throws and no
        // unlinked notification follows.
        if (result.IsError)
        {
            throw new InvalidOperationException(result.Error);
        }
        await _client.DeleteAgentDataAsync(request.DeletionUid,
                                           result.AccessToken,
                                           ct);

        // A stored status is required here; unlike login, none is created when it is missing.
        var linkStatus = await _linkStatus.GetAsync("1");

        Lordatec.Framework.Check.State(linkStatus is not null, "linkStatus != null");

        linkStatus!.DeleteCloudData();
        await _linkStatus.UpsertAsync(linkStatus);

        await _publisher.Publish(new UnlinkedFromLordatecIdNotification(), ct);
    }
}
