using System.Security.Cryptography;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

/// <summary>
/// MD5 hashes in Base64, the form of the file and chunk hashes the cloud keeps.
/// </summary>
public static class HashHelper
{
    public static string ComputeHash(byte[] content) => Convert.ToBase64String(MD5.HashData(content));

    public static string ComputeHash(Stream stream) => Convert.ToBase64String(MD5.HashData(stream));

    /// <summary>
    /// Throws a <see cref="CryptographicException"/> when the content doesn't have the hash.
    /// </summary>
    public static void VerifyHash(byte[] content, string hash) => Verify(ComputeHash(content), hash);

    public static void VerifyHash(Stream stream, string hash) => Verify(ComputeHash(stream), hash);

    /// <summary>
    /// Hashes the whole stream and rewinds it, so it can be read again from the start.
    /// </summary>
    public static (Stream Stream, string Hash) CreateMd5Hash(this Stream stream)
    {
        var hash = ComputeHash(stream);
        stream.Seek(0, SeekOrigin.Begin);
        return (stream, hash);
    }

    private static void Verify(string actual, string expected)
    {
        if (actual != expected)
        {
            throw new CryptographicException($"Hash mismatch: expected '{expected}', got '{actual}'");
        }
    }
}
