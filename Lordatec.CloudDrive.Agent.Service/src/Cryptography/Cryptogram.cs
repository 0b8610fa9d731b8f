namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// AES-GCM output of one chunk: ciphertext, nonce and authentication tag.
/// </summary>
public sealed class Cryptogram
{
    public required byte[] Content { get; init; }
    public required byte[] Nonce { get; init; }
    public required byte[] Tag { get; init; }

    /// <summary>
    /// The bytes stored in the cloud for the chunk, encryption overhead included.
    /// </summary>
    public long TotalSize => Content.Length + Nonce.Length + Tag.Length;
}
