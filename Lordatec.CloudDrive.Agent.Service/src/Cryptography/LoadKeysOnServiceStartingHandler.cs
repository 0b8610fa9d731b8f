using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Common.Documents;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// Loads the stored keys at startup, so uploads and restores can encrypt and decrypt.
/// </summary>
public sealed class LoadKeysOnServiceStartingHandler(IRepository<StoredPrivateKey> keys, KeyHolder keyHolder)
    : INotificationHandler<ServiceStartingNotification>
{
    public async Task Handle(ServiceStartingNotification notification, CancellationToken cancellationToken)
    {
        var sender = await keys.GetAsync(StoredPrivateKey.SenderId);
        var recipient = await keys.GetAsync(StoredPrivateKey.RecipientId);
        if (sender != null && recipient != null)
        {
            keyHolder.SetKeys(sender.ToKey(), recipient.ToKey());
        }
    }
}
