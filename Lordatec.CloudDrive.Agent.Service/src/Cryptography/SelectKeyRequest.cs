using System.Security.Cryptography;
using Lordatec.CloudDrive.Common.Documents;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// Makes an existing recipient key, read from the user's PEM file, the key of this agent.
/// </summary>
public sealed class SelectKeyRequest : IRequest
{
    public required ECDiffieHellman RecipientKey { get; init; }
}

public sealed class SelectKeyHandler(IRepository<StoredPrivateKey> keys, KeyHolder keyHolder)
    : IRequestHandler<SelectKeyRequest>
{
    public Task Handle(SelectKeyRequest request, CancellationToken cancellationToken)
        => StoreKeysAsync(keys, keyHolder, request.RecipientKey);

    /// <summary>
    /// Stores the recipient key, and the agent's sender key when it has none yet, and loads both
    /// into the <see cref="KeyHolder"/>.
    /// </summary>
    internal static async Task StoreKeysAsync(IRepository<StoredPrivateKey> keys, KeyHolder keyHolder, ECDiffieHellman recipientKey)
    {
        var sender = await keys.GetAsync(StoredPrivateKey.SenderId);
        if (sender == null)
        {
            using var senderKey = CryptographyParameters.CreateEcDiffieHellmanCng();
            senderKey.GenerateKey(CryptographyParameters.Curve);
            sender = StoredPrivateKey.From(StoredPrivateKey.SenderId, senderKey);
            await keys.UpsertAsync(sender);
        }

        var recipient = StoredPrivateKey.From(StoredPrivateKey.RecipientId, recipientKey);
        await keys.UpsertAsync(recipient);

        keyHolder.SetKeys(sender.ToKey(), recipient.ToKey());
    }
}
