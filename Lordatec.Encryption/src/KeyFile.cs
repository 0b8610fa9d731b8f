using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Lordatec.Encryption.CodeContracts;
using Microsoft.AspNetCore.DataProtection;

namespace Lordatec.Encryption;

/// <summary>
/// A file, that can hold encryption keys
/// </summary>
public sealed class KeyFile : IDisposable
{
    /// <summary>
    /// The currently active certificate (=current password)
    /// </summary>
    /// <value>
    /// Can be <c>null</c> when the key file has no active certificate or it was ignored while reading
    /// </value>
    public X509Certificate2? ActiveCertificate { get; }

    /// <summary>
    /// Off Windows the data protection key ring kept on this machine (~/.aspnet/DataProtection-Keys)
    /// does the work of DPAPI's LocalMachine scope for the active secret.
    /// </summary>
    private static readonly Lazy<IDataProtector> MachineSecretProtector =
        new(() => DataProtectionProvider.Create("VistaSoft").CreateProtector("KeyFile.ActiveHash"));

    /// <summary>
    /// Cryptography keys belonging to older passwords
    /// </summary>
    public IReadOnlyList<X509Certificate2> OldCertificates { get; }

    /// <summary>
    /// DB keys, mapped map from certificate thumbprint to symmetric key
    /// </summary>
    public IReadOnlyDictionary<string, byte[]> DbKeys { get; }

    private KeyFile(
        X509Certificate2? activeCertificate,
        IReadOnlyList<X509Certificate2> oldCertificates,
        IReadOnlyDictionary<string, byte[]> dbKeys
    )
    {
        ActiveCertificate = activeCertificate;
        OldCertificates = oldCertificates;
        DbKeys = dbKeys;
    }

    /// <summary>
    /// Creates a new certificate that can be stored into the KeyFile
    /// </summary>
    /// <returns>The certificate</returns>
    public static X509Certificate2 CreateNewCertificate()
    {
        const string subjectName = "CN=VistaSoftEncryption";

        using var rsa = RSA.Create(2048);
        var req = new CertificateRequest(subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(
            new X509KeyUsageExtension(
                X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature,
                critical: true
            )
        );

        var now = DateTimeOffset.Now;
        var cert = req.CreateSelfSigned(now.AddDays(-1), DateTimeOffset.MaxValue);
        return cert;
    }

    /// <summary>
    /// Reads a key-file
    /// </summary>
    /// <param name="keyFileStream">The stream, containing the keyfile</param>
    /// <param name="ignoreActiveCert">Whether to ignore key for the active certificate</param>
    /// <returns>The read key file</returns>
    /// <exception cref="InvalidOperationException">When the KeyFile does contain the active cert, but belongs to another machine.</exception>
    /// <remarks>
    /// This is used in the tool.
    /// </remarks>
    public static KeyFile Read(Stream keyFileStream, bool ignoreActiveCert)
    {
        if (!ignoreActiveCert)
        {
            if (!TryRead(keyFileStream, out var ret))
                throw new InvalidOperationException("Cannot read key-file. Maybe it is from another machine?");

            return ret;
        }

        var json = ReadJson(keyFileStream);
        var oldCerts = LoadOldCertificates(json);
        var dbKeys = LoadDbKeys(json.DbKeys.Where(kvp => kvp.Key != json.ActiveThumbprint), oldCerts);
        return new KeyFile(null, oldCerts, dbKeys);
    }

    /// <summary>
    /// Reads a key-file
    /// </summary>
    /// <param name="keyFileStream">The stream, containing the keyfile</param>
    /// <param name="result">The read key file on success</param>
    /// <returns>Whether the reaing was successful</returns>
    /// <remarks>
    /// This is used in the maintenance code of depending applications on windows.
    /// </remarks>
    public static bool TryRead(Stream keyFileStream, [NotNullWhen(true)] out KeyFile? result)
    {
        result = null;
        var json = ReadJson(keyFileStream);

        Check.State(
            string.IsNullOrWhiteSpace(json.ActiveHash) && string.IsNullOrWhiteSpace(json.ActiveThumbprint)
            || (!string.IsNullOrWhiteSpace(json.ActiveHash) && !string.IsNullOrWhiteSpace(json.ActiveThumbprint)),
            "A secret is required for an active certificate."
        );

        X509Certificate2? activeCert = null;
        if (!string.IsNullOrWhiteSpace(json.ActiveThumbprint))
        {
            Check.State(!string.IsNullOrWhiteSpace(json.ActiveHash), "Key-file contains secret but no active certificate");

            Check.State(json.Certificates.TryGetValue(json.ActiveThumbprint, out var activeCertBase64),
                "Could not find active certificate PFX in certificates");
            try
            {
                using var activeCertHash = DecryptActiveHash(json.ActiveHash!);
                activeCert = Base64ToCertificate(activeCertBase64, activeCertHash);
            }
            catch (CryptographicException)
            {
                return false;
            }

            Check.State(activeCert.Thumbprint == json.ActiveThumbprint,
                "activeCert.Thumbprint == json.ActiveThumbprint");
        }

        result = BuildKeyFile(json, activeCert);
        return true;
    }

    /// <summary>
    /// Tries to read a keyfile using a password
    /// </summary>
    /// <param name="keyFileStream">The stream, containing the keyfile</param>
    /// <param name="pwHash">The active password (<c>null</c> if old passwords are used)</param>
    /// <param name="result">The read key file on success</param>
    /// <returns>Whether the reaing was successful</returns>
    /// <remarks>
    /// This it usedin the performance sensitive application, so exceptions are avoided.
    /// </remarks>
    public static bool TryReadWithPassword(Stream keyFileStream, SecureString? pwHash, [NotNullWhen(true)] out KeyFile? result)
    {
        result = null;
        var json = ReadJson(keyFileStream);

        X509Certificate2? activeCert = null;
        if (!string.IsNullOrWhiteSpace(json.ActiveThumbprint))
        {
            if (pwHash == null)
                return false;
            Check.State(json.Certificates.TryGetValue(json.ActiveThumbprint, out var activeCertBase64),
                "Could not find active certificate PFX in certificates");
            try
            {
                activeCert = Base64ToCertificate(activeCertBase64, pwHash);
            }
            catch (CryptographicException)
            {
                return false;
            }

            Check.State(activeCert.Thumbprint == json.ActiveThumbprint,
                "activeCert.Thumbprint == json.ActiveThumbprint");
        }

        result = BuildKeyFile(json, activeCert);
        return true;
    }

    public static bool CheckPassword(Stream keyFileStream, SecureString? pwHash)
    {
        var json = ReadJson(keyFileStream);

        if (string.IsNullOrWhiteSpace(json.ActiveThumbprint))
        {
            return pwHash == null;
        }

        if (pwHash == null)
        {
            return false;
        }

        Check.State(json.Certificates.TryGetValue(json.ActiveThumbprint, out var activeCertBase64),
            "Could not find active certificate PFX in certificates");
        X509Certificate2? activeCert;
        try
        {
            activeCert = Base64ToCertificate(activeCertBase64, pwHash);
        }
        catch (CryptographicException)
        {
            return false;
        }

        using (activeCert)
        {
            Check.State(activeCert.Thumbprint == json.ActiveThumbprint,
                "activeCert.Thumbprint == json.ActiveThumbprint");
            return true;
        }
    }

    /// <summary>
    /// Writes a new keyfile
    /// </summary>
    /// <param name="toWrite">The file to write to (will be overwritten)</param>
    /// <param name="secret">&lt;null&gt; if you want no active certificate, otherwise the secret for the active certificate</param>
    /// <param name="activeCert">&lt;null&gt; if you want no active certificate, otherwise the active certificate (must contain private key)</param>
    /// <param name="oldCertificates">The old certificates (all must have a private key)</param>
    /// <param name="dbKeys">All the db keys, mapped from their certificate thumbprint</param>
    /// <exception cref="ArgumentException"><paramref name="toWrite"/> was not write-able</exception>
    /// <exception cref="ArgumentException">
    /// Both <paramref name="secret"/> and <paramref name="activeCert"/> must be <c>null</c> or not null
    /// </exception>
    /// <exception cref="ArgumentException">All certificates must contain private key</exception>
    /// <exception cref="ArgumentException"><paramref name="dbKeys"/> has unknown (=not in <paramref name="oldCertificates"/> or <paramref name="activeCert"/>) certificate id</exception>
    public static void WriteNew(
        Stream toWrite,
        SecureString? secret,
        X509Certificate2? activeCert,
        IReadOnlyCollection<X509Certificate2> oldCertificates,
        IReadOnlyDictionary<string, byte[]> dbKeys
    )
    {
        Check.Argument(toWrite.CanWrite, "toWrite.CanWrite");
        Check.Argument(
            (secret == null && activeCert == null) || (secret != null && activeCert != null),
            "(pwHash == null && activeCert == null) || (pwHash != null && activeCert != null)"
        );

        var allCerts = activeCert == null
            ? oldCertificates
            : oldCertificates.Append(activeCert).ToArray();
        Check.Argument(allCerts.All(c => c.HasPrivateKey), "allCerts.All(c => c.HasPrivateKey)");
        var allThumbprints = allCerts.Select(c => c.Thumbprint).ToList();
        Check.Argument(dbKeys.Keys.All(allThumbprints.Contains), "dbKeys.Keys.All(allThumbprints.Contains)");

        var json = new KeyFileJson
        {
            ActiveThumbprint = activeCert?.Thumbprint,
            ActiveHash = EncryptActiveHash(secret),
            Certificates = allCerts.ToDictionary(
                cert => cert.Thumbprint,
                cert => CertificateToBase64(cert, ReferenceEquals(cert, activeCert) ? secret : null)
            ),
            DbKeys = new Dictionary<string, string>(
                dbKeys.Select(kvp =>
                    new KeyValuePair<string, string>(
                        kvp.Key,
                        DbKeyToBase64(kvp.Value, allCerts.First(c => c.Thumbprint == kvp.Key))
                    )
                )
            ),
        };

        toWrite.SetLength(0);
        toWrite.Seek(0, SeekOrigin.Begin);
        using var jsonWriter = new Utf8JsonWriter(
            toWrite, new JsonWriterOptions { Indented = true }
        );
        JsonSerializer.Serialize(
            jsonWriter, json, new JsonSerializerOptions
            {
                WriteIndented = true,
                TypeInfoResolver = AotJsonContext.Default
            }
        );
    }

    /// <summary>
    /// Adds certificates to an existing keyfile
    /// </summary>
    /// <param name="toModify">The stream, containing the existing keyfile</param>
    /// <param name="newOldCertificates">The new old certificates that should be added to the file</param>
    /// <param name="newDbKeys">collection of new database keys, mapped from their certificate thumbprint</param>
    public static void Add(
        Stream toModify,
        IReadOnlyCollection<X509Certificate2> newOldCertificates,
        IReadOnlyDictionary<string, byte[]> newDbKeys
    )
    {
        var json = ReadJson(toModify);
        foreach (var newOldCert in newOldCertificates)
        {
            json.Certificates[newOldCert.Thumbprint] = CertificateToBase64(newOldCert, null);
        }

        foreach (var newDbKey in newDbKeys)
        {
            var certificate = newOldCertificates.FirstOrDefault(c => c.Thumbprint == newDbKey.Key);
            Check.Argument(certificate != null, "Can only add DB keys for new old certificates");
            json.DbKeys[newDbKey.Key] = DbKeyToBase64(newDbKey.Value, certificate!);
        }

        toModify.SetLength(0);
        toModify.Seek(0, SeekOrigin.Begin);
        using var jsonWriter = new Utf8JsonWriter(
            toModify, new JsonWriterOptions { Indented = true }
        );
        JsonSerializer.Serialize(
            jsonWriter, json, new JsonSerializerOptions
            {
                WriteIndented = true,
                TypeInfoResolver = AotJsonContext.Default
            }
        );
    }

    /// <inheritdoc />
    public void Dispose()
    {
        ActiveCertificate?.Dispose();
        foreach (var oldCert in OldCertificates)
        {
            oldCert.Dispose();
        }

        foreach (var dbKey in DbKeys.Values)
        {
            Array.Clear(dbKey);
        }
    }

    private static KeyFile BuildKeyFile(KeyFileJson json, X509Certificate2? activeCert)
    {
        var oldCerts = LoadOldCertificates(json);
        var allCerts = activeCert != null ? oldCerts.Append(activeCert).ToList() : oldCerts;
        var dbKeys = LoadDbKeys(json.DbKeys, allCerts);

        return new KeyFile(activeCert, oldCerts, dbKeys);
    }

    private static List<X509Certificate2> LoadOldCertificates(KeyFileJson json)
    {
        var oldCerts = new List<X509Certificate2>();
        foreach (var certPair in json.Certificates)
        {
            if (certPair.Key == json.ActiveThumbprint) continue;

            X509Certificate2 oldCert;
            using (var oldSecret = GetOldSecret(certPair.Key))
            {
                oldCert = Base64ToCertificate(certPair.Value, oldSecret);
            }

            Check.State(oldCert.Thumbprint == certPair.Key, "oldCert.Thumbprint == certPair.Key");

            oldCerts.Add(oldCert);
        }

        return oldCerts;
    }

    private static Dictionary<string, byte[]> LoadDbKeys(
        IEnumerable<KeyValuePair<string, string>> base64DbKeys,
        IReadOnlyCollection<X509Certificate2> allCerts
    )
    {
        var dbKeys = new Dictionary<string, byte[]>();
        foreach (var kvp in base64DbKeys)
        {
            var cert = allCerts.First(c => c.Thumbprint == kvp.Key);
            var key = Base64ToDbKey(kvp.Value, cert);
            dbKeys.Add(kvp.Key, key);
        }

        return dbKeys;
    }

    private static byte[] Base64ToDbKey(string dbKey, X509Certificate2 certificate)
    {
        var encrypted = Convert.FromBase64String(dbKey);
        using var privateKey = certificate.GetRSAPrivateKey();
        Check.Argument(privateKey != null, "privateKey != null");
        return privateKey.Decrypt(encrypted, RSAEncryptionPadding.OaepSHA1);
    }

    private static string DbKeyToBase64(byte[] dbKey, X509Certificate2 certificate)
    {
        using var privateKey = certificate.GetRSAPrivateKey();
        Check.Argument(privateKey != null, "privateKey != null");
        var encrypted = privateKey.Encrypt(dbKey, RSAEncryptionPadding.OaepSHA1);
        return Convert.ToBase64String(encrypted);
    }

    private static X509Certificate2 Base64ToCertificate(string base64, SecureString secret)
    {
        return X509CertificateLoader.LoadPkcs12(
            Convert.FromBase64String(base64),
            SecureStringToString(secret),
            X509KeyStorageFlags.Exportable
        );
    }

    private static string CertificateToBase64(X509Certificate2 cert, SecureString? secret)
    {
        byte[] pfx;
        if (secret == null)
        {
            using var oldSecret = GetOldSecret(cert.Thumbprint);
            pfx = PfxFromCertificate(cert, oldSecret);
        }
        else
        {
            pfx = PfxFromCertificate(cert, secret);
        }


        var pfxBase64 = Convert.ToBase64String(pfx);
        return pfxBase64;
    }

    private static string SecureStringToString(SecureString secureString)
    {
        if (secureString == null)
            throw new ArgumentNullException(nameof(secureString));

        nint valuePtr = IntPtr.Zero;

        try
        {
            // Convert SecureString to a pointer to a BSTR
            valuePtr = Marshal.SecureStringToBSTR(secureString);

            // Convert the BSTR (wide string) to a .NET string
            return Marshal.PtrToStringBSTR(valuePtr);
        }
        finally
        {
            // Ensure the unmanaged memory is freed after use
            if (valuePtr != IntPtr.Zero)
                Marshal.ZeroFreeBSTR(valuePtr);
        }
    }

    private static SecureString GetOldSecret(string thumbprint)
    {
        var ret = new SecureString();
        foreach (var c in "unprotected-")
            ret.AppendChar(c);
        foreach (var c in thumbprint)
            ret.AppendChar(c);
        ret.MakeReadOnly();
        return ret;
    }

    [return: NotNullIfNotNull("secret")]
    private static string? EncryptActiveHash(SecureString? secret)
    {
        if (secret == null)
            return null;

        nint bstrPtr = IntPtr.Zero;
        byte[]? encrypted;

        try
        {
            // Convert SecureString to BSTR (null-terminated Unicode)
            bstrPtr = Marshal.SecureStringToBSTR(secret);

            // Get BSTR length in bytes (excluding null terminator)
            int length = Marshal.ReadInt32(bstrPtr, -4);

            // Copy raw UTF-16 data
            byte[] unicodeBytes = new byte[length];
            try
            {
                Marshal.Copy(bstrPtr, unicodeBytes, 0, length);

                // Encrypt using DPAPI (off Windows the machine's data protection key ring)
                encrypted = OperatingSystem.IsWindows() ? ProtectedData.Protect(
                    unicodeBytes,
                    null,
                    DataProtectionScope.LocalMachine
                ) : MachineSecretProtector.Value.Protect(unicodeBytes);
            }
            finally
            {
                // Wipe sensitive buffer
                Array.Clear(unicodeBytes);
            }
        }
        finally
        {
            // Zero out BSTR memory and free
            if (bstrPtr != IntPtr.Zero)
            {
                Marshal.ZeroFreeBSTR(bstrPtr);
            }
        }

        return Convert.ToBase64String(encrypted);
    }

    private static SecureString DecryptActiveHash(string encryptedBase64)
    {
        var encrypted = Convert.FromBase64String(encryptedBase64);
        byte[] decrypted = OperatingSystem.IsWindows() ? ProtectedData.Unprotect(
            encrypted,
            null,
            DataProtectionScope.LocalMachine
        ) : MachineSecretProtector.Value.Unprotect(encrypted);

        try
        {
            var secureString = new SecureString();

            // Convert raw UTF-16 bytes to SecureString
            for (int i = 0; i < decrypted.Length; i += 2)
            {
                // Read little-endian UTF-16 character
                char c = BitConverter.ToChar(decrypted, i);
                secureString.AppendChar(c);
            }

            secureString.MakeReadOnly();
            return secureString;
        }
        finally
        {
            // Scrub sensitive data
            Array.Clear(decrypted);
        }
    }

    private static byte[] PfxFromCertificate(X509Certificate2 certificate, SecureString secret)
    {
        var pfx = certificate.Export(X509ContentType.Pfx, secret);
        return pfx;
    }

    private static KeyFileJson ReadJson(Stream keyFileStream)
    {
        var json = JsonSerializer.Deserialize<KeyFileJson>(
            keyFileStream,
            new JsonSerializerOptions { TypeInfoResolver = AotJsonContext.Default }
        );
        Check.State(json != null, "Key-file does not contain a valid json representation");
        return json;
    }

    public sealed class KeyFileJson
    {
        public string? ActiveThumbprint { get; init; }
        public string? ActiveHash { get; init; }
        public Dictionary<string, string> Certificates { get; init; } = [];
        public Dictionary<string, string> DbKeys { get; init; } = [];
    }
}
