using System.Security.Cryptography;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Common.Documents;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// An ECDH key pair in the database: "Recipient" is the user's key, "Sender" the agent's own.
/// The private key (PKCS#8) is an <see cref="EncryptedToken"/>, so the database mapper protects it.
/// </summary>
public sealed class StoredPrivateKey : IDocument
{
    public const string RecipientId = "Recipient";
    public const string SenderId = "Sender";

    public required string Id { get; init; }
    public required byte[] PublicKey { get; init; }
    public required EncryptedToken PrivateKey { get; init; }

    public static StoredPrivateKey From(string id, ECDiffieHellman key) => new()
    {
        Id = id,
        PublicKey = key.ExportSubjectPublicKeyInfo(),
        PrivateKey = Convert.ToBase64String(key.ExportPkcs8PrivateKey()),
    };

    public ECDiffieHellman ToKey()
    {
        var key = CryptographyParameters.CreateEcDiffieHellmanCng();
        key.ImportPkcs8PrivateKey(Convert.FromBase64String(PrivateKey.Value), out _);
        return key;
    }
}
