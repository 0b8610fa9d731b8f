using System.Security.Cryptography;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// The algorithms and sizes shared by key creation, chunk encryption and decryption.
/// </summary>
public static class CryptographyParameters
{
    /// <summary>
    /// The curve of the recipient (user) and sender (agent) ECDH keys.
    /// </summary>
    public static readonly ECCurve Curve = ECCurve.NamedCurves.nistP256;

    /// <summary>
    /// The hash with which the ECDH secret becomes the AES key.
    /// </summary>
    public static readonly HashAlgorithmName KeyDerivationHash = HashAlgorithmName.SHA256;

    public static readonly int NonceSize = AesGcm.NonceByteSizes.MaxSize;
    public static readonly int TagSize = AesGcm.TagByteSizes.MaxSize;

    /// <summary>
    /// Protects the private key in the PEM file the user downloads with the user's password.
    /// </summary>
    public static readonly PbeParameters PemEncryption = new(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 100_000);

    /// <summary>
    /// An ECDH key object; CNG on Windows, the platform's implementation elsewhere.
    /// </summary>
    public static ECDiffieHellman CreateEcDiffieHellmanCng()
        => OperatingSystem.IsWindows() ? new ECDiffieHellmanCng() : ECDiffieHellman.Create();

    /// <summary>
    /// Derives a key from the ECDH secret hashed after the salt.
    /// </summary>
    public static byte[] DeriveKeyFromHash(this ECDiffieHellman key, ECDiffieHellmanPublicKey otherPartyPublicKey,
                                           HashAlgorithmName hashAlgorithm, byte[] salt)
        => key.DeriveKeyFromHash(otherPartyPublicKey, hashAlgorithm, salt, null);
}
