using System.Security.Cryptography;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// Decrypts chunks made by <see cref="Encryptor"/> with the recipient private key and the
/// sender public key the file was uploaded with.
/// </summary>
public sealed class Decryptor(KeyHolder keyHolder)
{
    private readonly KeyHolder _keyHolder = keyHolder;

    /// <summary>
    /// Writes the plaintext of the chunk to <paramref name="target"/>; throws a
    /// <see cref="CryptographicException"/> when the chunk was changed or belongs to another file
    /// id or index.
    /// </summary>
    public async Task DecryptAsync(Cryptogram cryptogram, string fileId, int chunkIndex, byte[] senderPublicKey,
                                   Stream target, CancellationToken ct)
    {
        using var sender = CryptographyParameters.CreateEcDiffieHellmanCng();
        sender.ImportSubjectPublicKeyInfo(senderPublicKey, out _);

        var key = _keyHolder.GetRecipient().DeriveKeyFromHash(sender.PublicKey, CryptographyParameters.KeyDerivationHash);
        using var aesGcm = new AesGcm(key, cryptogram.Tag.Length);

        var plaintext = new byte[cryptogram.Content.Length];
        aesGcm.Decrypt(cryptogram.Nonce, cryptogram.Content, cryptogram.Tag, plaintext,
                       Encryptor.AssociatedData(fileId, chunkIndex));

        await target.WriteAsync(plaintext, ct);
    }
}
