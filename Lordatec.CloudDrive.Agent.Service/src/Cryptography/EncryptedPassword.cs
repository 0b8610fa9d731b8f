namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// A custom backup's password, AES-GCM encrypted with a key agreed between the sender key and the
/// recipient key; stored in the cloud as JSON.
/// </summary>
public sealed class EncryptedPassword
{
    public required byte[] Content { get; init; }
    public required byte[] Nonce { get; init; }
    public required byte[] Tag { get; init; }
    public required byte[] SenderPublicKey { get; init; }
}
