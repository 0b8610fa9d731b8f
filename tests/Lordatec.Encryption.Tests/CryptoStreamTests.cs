/*
 * Round-trips random data through the encrypting stream and checks several things. The output must
 * hide the plaintext, and reading must work across block boundaries, after a Flush in the middle
 * of writing, and with a provider that holds the certificate only as an old one. A different
 * certificate must make opening fail, an unencrypted stream must come back unchanged, and a
 * provider without an active certificate must refuse to write.
 */
using System.Security.Cryptography;
using Lordatec.Encryption;
using CryptoStream = Lordatec.Encryption.CryptoStream;

namespace Lordatec.Encryption.Tests;

/// <summary>
/// Writes and reads VistaSoft files the way the agent joins the parts: the ProtectionProvider hands
/// out the protector and key data, and the CryptoStream wraps the file.
/// </summary>
public class CryptoStreamTests
{
    // More than one 1 MB block, so block boundaries and the per-block overhead are crossed.
    private static readonly byte[] Plain = RandomNumberGenerator.GetBytes(1024 * 1024 * 2 + 333);

    /// <summary>
    /// Returns a fresh stream at position zero over the written bytes, ready for the tests to
    /// inspect or hand to ForReading.
    /// </summary>
    private static MemoryStream Encrypt(ProtectionProvider provider, byte[] plain)
    {
        var file = new MemoryStream();
        var (writer, keyData) = provider.ForWriting();
        // The using block disposes the writer before ToArray. Since the full plaintext decrypts
        // afterwards, disposal has written out everything still pending.
        using (var crypto = CryptoStream.ForWriting(file, keyData, writer))
            crypto.Write(plain);
        // Disposing the CryptoStream closes the file; its bytes stay readable.
        return new MemoryStream(file.ToArray());
    }

    [Fact]
    public void RoundTripDecryptsWhatWasWrittenAndSeeksIntoLaterBlocks()
    {
        using var cert = KeyFile.CreateNewCertificate();
        using var provider = new ProtectionProvider(cert);
        var file = Encrypt(provider, Plain);

        // The output must be recognised as encrypted, and IndexOf returning -1 shows that the
        // first 64 plaintext bytes appear nowhere in it.
        Assert.True(CryptoStream.IsEncryptedStream(file));
        Assert.Equal(-1, file.ToArray().AsSpan().IndexOf(Plain.AsSpan(0, 64)));

        // A provider holding the certificate only as an old one can still read.
        using var reader = new ProtectionProvider(null!, cert);
        // The provider's ForReading is passed as a callback; the last test shows that it is not
        // called for plain input.
        using var decrypted = CryptoStream.ForReading(file, reader.ForReading);
        // Length reports the plaintext size, 2 × 1,048,576 + 333 = 2,097,485 bytes.
        Assert.Equal(Plain.Length, decrypted.Length);
        var copy = new MemoryStream();
        decrypted.CopyTo(copy);
        Assert.Equal(Plain, copy.ToArray());

        // 1,048,576 + 5,000 = 1,053,576 lands 5,000 bytes into the second 1 MB block, so this read
        // starts after the first block.
        decrypted.Seek(1024 * 1024 + 5000, SeekOrigin.Begin);
        var part = new byte[100];
        decrypted.ReadExactly(part);
        Assert.Equal(Plain.AsSpan(1024 * 1024 + 5000, 100).ToArray(), part);
    }

    [Fact]
    public void WritingOnAfterAFlushKeepsTheFileReadable()
    {
        using var cert = KeyFile.CreateNewCertificate();
        using var provider = new ProtectionProvider(cert);
        var file = new MemoryStream();
        var (writer, keyData) = provider.ForWriting();
        using (var crypto = CryptoStream.ForWriting(file, keyData, writer))
        {
            // The Flush after 1,000 bytes comes in the middle of a block, and writing on after it
            // must still give a stream that decrypts to the full plaintext.
            crypto.Write(Plain, 0, 1000);
            crypto.Flush();
            crypto.Write(Plain, 1000, Plain.Length - 1000);
        }

        // Reads from a copy of the bytes, because disposing the writer closed the original stream.
        using var decrypted = CryptoStream.ForReading(new MemoryStream(file.ToArray()), provider.ForReading);
        var copy = new MemoryStream();
        decrypted.CopyTo(copy);
        Assert.Equal(Plain, copy.ToArray());
    }

    [Fact]
    public void ReadingWithAnotherCertificateFails()
    {
        using var cert = KeyFile.CreateNewCertificate();
        using var other = KeyFile.CreateNewCertificate();
        using var provider = new ProtectionProvider(cert);
        var file = Encrypt(provider, Plain);

        using var wrong = new ProtectionProvider(other);
        // ForReading throws as soon as it is opened, before any Read; ThrowsAny also accepts
        // subclasses of CryptographicException.
        Assert.ThrowsAny<CryptographicException>(() => CryptoStream.ForReading(file, wrong.ForReading));
    }

    [Fact]
    public void PlainStreamIsReadAsIsAndReadOnlyProviderCannotWrite()
    {
        var plain = new MemoryStream(Plain);
        // The callback throws if it is ever called, so Assert.Same proves that a plain stream is
        // returned without asking the provider.
        Assert.Same(plain, CryptoStream.ForReading(plain, _ => throw new InvalidOperationException()));

        using var cert = KeyFile.CreateNewCertificate();
        using var readOnly = new ProtectionProvider(null!, cert);
        // A provider whose active certificate is null has nothing to write with and throws.
        Assert.Throws<InvalidOperationException>(() => readOnly.ForWriting());
    }
}
