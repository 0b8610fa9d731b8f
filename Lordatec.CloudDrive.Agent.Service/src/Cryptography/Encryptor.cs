using System.Security.Cryptography;
using System.Text;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// Encrypts the chunks of uploaded files with AES-GCM. The key is agreed between the agent's
/// sender key and the user's recipient public key (ECDH, SHA-256), so only the holder of the
/// recipient private key can decrypt. The file id and chunk index are authenticated with each
/// chunk.
/// </summary>
public sealed class Encryptor(KeyHolder keyHolder)
{
    private readonly KeyHolder _keyHolder = keyHolder;

    /// <summary>
    /// Reads chunk <paramref name="chunkIndex"/> of <paramref name="chunkSize"/> bytes from the
    /// stream and returns it encrypted, with the hash of the ciphertext as signature.
    /// </summary>
    public async Task<(Cryptogram Cryptogram, string Signature)> EncryptAsync(
        Stream stream, string fileId, int chunkIndex, int chunkSize, CancellationToken ct)
    {
        if (stream.CanSeek)
        {
            stream.Position = (long)chunkIndex * chunkSize;
        }

        var buffer = new byte[chunkSize];
        var length = await stream.ReadAtLeastAsync(buffer, chunkSize, throwOnEndOfStream: false, ct);
        var plaintext = buffer.AsSpan(0, length);

        var key = _keyHolder.GetSender().DeriveKeyFromHash(_keyHolder.GetRecipient().PublicKey, CryptographyParameters.KeyDerivationHash);
        using var aesGcm = new AesGcm(key, CryptographyParameters.TagSize);

        var nonce = new byte[CryptographyParameters.NonceSize];
        RandomNumberGenerator.Fill(nonce);
        var tag = new byte[CryptographyParameters.TagSize];
        var content = new byte[length];
        aesGcm.Encrypt(nonce, plaintext, content, tag, AssociatedData(fileId, chunkIndex));

        return (new Cryptogram { Content = content, Nonce = nonce, Tag = tag }, HashHelper.ComputeHash(content));
    }

    internal static byte[] AssociatedData(string fileId, int chunkIndex)
        => [.. Encoding.UTF8.GetBytes(fileId), .. BitConverter.GetBytes(chunkIndex)];
}
