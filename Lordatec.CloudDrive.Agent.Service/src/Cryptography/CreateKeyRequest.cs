using System.Net;
using System.Security;
using Lordatec.CloudDrive.Common.Documents;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// Creates the user's recipient key; the reply is its private key as PEM, encrypted with the
/// password, for the user to download.
/// </summary>
public sealed class CreateKeyRequest : IRequest<string>
{
    public required SecureString Password { get; init; }
}

public sealed class CreateKeyHandler(IRepository<StoredPrivateKey> keys, KeyHolder keyHolder)
    : IRequestHandler<CreateKeyRequest, string>
{
    public async Task<string> Handle(CreateKeyRequest request, CancellationToken cancellationToken)
    {
        using var recipient = CryptographyParameters.CreateEcDiffieHellmanCng();
        recipient.GenerateKey(CryptographyParameters.Curve);

        var pem = recipient.ExportEncryptedPkcs8PrivateKeyPem(
            new NetworkCredential(string.Empty, request.Password).Password,
            CryptographyParameters.PemEncryption);

        await SelectKeyHandler.StoreKeysAsync(keys, keyHolder, recipient);
        return pem;
    }
}
