/*
 * Exercises the key file. WriteNew stores an optional password, an optional active certificate, a
 * list of old certificates and database keys keyed by certificate thumbprint. Read returns those
 * parts, optionally leaving out the active certificate and its key. CheckPassword and
 * TryReadWithPassword test a password, and Add merges more certificates and keys into an existing
 * file. The tests set the stream's Position back to zero before each call on it.
 */
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Lordatec.Encryption.Tests;

/// <summary>
/// The key file VistaSoft keeps: the agent reads it with its active certificate, uploads a copy
/// that holds every certificate as an old one, and merges restored keys back in.
/// </summary>
public class KeyFileTests
{
    /// <summary>
    /// The password parameters take a SecureString; the tests pass null for a file without a
    /// password.
    /// </summary>
    private static SecureString Secret(string text)
    {
        var secret = new SecureString();
        foreach (var c in text) secret.AppendChar(c);
        return secret;
    }

    [Fact]
    public void ActiveKeyFileReadsBackAndItsUploadCopyHoldsOnlyOldCertificates()
    {
        using var active = KeyFile.CreateNewCertificate();
        using var old = KeyFile.CreateNewCertificate();
        // There are keys for both certificates, so the test can see which one is kept when the
        // active certificate is dropped.
        var dbKeys = new Dictionary<string, byte[]> { [active.Thumbprint] = [1, 2, 3], [old.Thumbprint] = [4, 5] };
        var file = new MemoryStream();
        KeyFile.WriteNew(file, Secret("pw"), active, [old], dbKeys);

        file.Position = 0;
        // Passing false keeps the active certificate; passing true, further down, drops it
        // together with its key.
        using (var read = KeyFile.Read(file, false))
        {
            Assert.Equal(active.Thumbprint, read.ActiveCertificate!.Thumbprint);
            // The private key comes back together with the active certificate.
            Assert.True(read.ActiveCertificate.HasPrivateKey);
            Assert.Equal([old.Thumbprint], read.OldCertificates.Select(c => c.Thumbprint));
            Assert.Equal(dbKeys, read.DbKeys);

            // The copy the agent uploads: no password, the active certificate among the old ones.
            var copy = new MemoryStream();
            // Password and active certificate are both null, and the spread puts every certificate
            // into the old list, with the former active one last.
            KeyFile.WriteNew(copy, null, null, [.. read.OldCertificates, read.ActiveCertificate], read.DbKeys);
            copy.Position = 0;
            // A file written without a password passes the check for a null password.
            Assert.True(KeyFile.CheckPassword(copy, null));
            copy.Position = 0;
            using var copied = KeyFile.Read(copy, false);
            Assert.Null(copied.ActiveCertificate);
            Assert.Equal(2, copied.OldCertificates.Count);
            Assert.Equal(dbKeys, copied.DbKeys);
        }

        file.Position = 0;
        // A password-protected file fails the null check and passes only with the right password.
        Assert.False(KeyFile.CheckPassword(file, null));
        file.Position = 0;
        Assert.True(KeyFile.CheckPassword(file, Secret("pw")));
        file.Position = 0;
        Assert.False(KeyFile.TryReadWithPassword(file, Secret("wrong"), out _));

        // Ignoring the active certificate drops its DB key as well.
        file.Position = 0;
        using var withoutActive = KeyFile.Read(file, true);
        Assert.Null(withoutActive.ActiveCertificate);
        Assert.Equal([old.Thumbprint], withoutActive.DbKeys.Keys);
    }

    [Fact]
    public void AddMergesNewCertificatesAndRejectsKeysOfUnknownOnes()
    {
        using var old = KeyFile.CreateNewCertificate();
        using var restored = KeyFile.CreateNewCertificate();
        var file = new MemoryStream();
        // The starting file has no password, no active certificate, and one old certificate with
        // its key.
        KeyFile.WriteNew(file, null, null, [old], new Dictionary<string, byte[]> { [old.Thumbprint] = [1] });

        file.Position = 0;
        // Add writes the restored certificate and its key into the same stream, which then reads
        // back both certificates.
        KeyFile.Add(file, [restored], new Dictionary<string, byte[]> { [restored.Thumbprint] = [9, 9] });
        file.Position = 0;
        using (var merged = KeyFile.Read(file, false))
        {
            Assert.Equal(2, merged.OldCertificates.Count);
            Assert.Equal([9, 9], merged.DbKeys[restored.Thumbprint]);
        }

        file.Position = 0;
        // This key names the file's existing certificate, but the call passes no certificates, and
        // Add throws ArgumentException.
        Assert.Throws<ArgumentException>(() =>
            KeyFile.Add(file, [], new Dictionary<string, byte[]> { [old.Thumbprint] = [2] }));
    }
}
