/*
 * Writes restored files to disk and checks them against the expected hash. Key files are buffered
 * in memory and checked, then merged into the local key file instead of overwriting it. Other
 * files are created at their own path. They are encrypted on the fly when the path is not a backup
 * or quality-control path and the local key file has an active certificate. VerifyFile only tests
 * that the target file exists.
 */
using System.Security.Cryptography.X509Certificates;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.Encryption;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.FileAccess;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

public sealed class OpenRestoreFile : IOpenRestoreFile
{
    private readonly VistaSoftSourceFileProvider _sourceFileProvider;

    public OpenRestoreFile(VistaSoftSourceFileProvider sourceFileProvider)
    {
        _sourceFileProvider = sourceFileProvider;
    }

    public async Task WriteAsync(string filePath, string hash, Func<Stream, CancellationToken, Task> writeFile,
        CancellationToken ct)
    {
        if (IsKeyFile(filePath))
        {
            await using var memStream = new MemoryStream();
            await writeFile(memStream, ct);

            // VerifyHash reads the buffer through to the end, so the stream is rewound before
            // hashing and again before the merge reads it.
            memStream.Seek(0, SeekOrigin.Begin);
            HashHelper.VerifyHash(memStream, hash);
            memStream.Seek(0, SeekOrigin.Begin);

            await MergeKeyFile(memStream);
        }
        else
        {
            await using var stream = OpenStream(filePath);
            await writeFile(stream, ct);
            // Flushing first makes sure every written byte is in the file before it is read back
            // for hashing.
            await stream.FlushAsync(ct);

            stream.Seek(0, SeekOrigin.Begin);
            HashHelper.VerifyHash(stream, hash);
        }
    }

    /// <summary>
    /// Only existence is checked; for key files, the configured key file location is checked
    /// instead of filePath.
    /// </summary>
    public bool VerifyFile(string filePath, long filePayloadSize, string fileSourceFileHash)
    {
        if (IsKeyFile(filePath))
        {
            return SystemFile.Exists(_sourceFileProvider.KeyFilePath);
        }

        return SystemFile.Exists(filePath);
    }

    private Stream OpenStream(string filePath)
    {
        var fileStream = SystemFile.Create(filePath);
        // Both conditions must hold, so with no active certificate every file is written in plain
        // form.
        return IsEncryptedFile(filePath) && HasActiveCertificate() ? WrapStreamIfNecessary(fileStream) : fileStream;
    }

    private Stream WrapStreamIfNecessary(Stream fileStream)
    {
        var protectionProvider = _sourceFileProvider.DataProtector;
        // Precondition: an active certificate implies that a data protector was configured.
        Check.State(protectionProvider != null, "Cannot have active certificate and no protection provider");
        var (protectDateProvider, iv) = protectionProvider.ForWriting();
        return CryptoStream.ForWriting(fileStream, iv, protectDateProvider);
    }

    private bool HasActiveCertificate()
    {
        return _sourceFileProvider.KeyFile?.ActiveCertificate != null;
    }

    private static bool IsEncryptedFile(string filePath)
    {
        // The match is case-sensitive and can occur anywhere in the path; for example,
        // "D:\Data\Backup\a.db" contains "Backup" and is written unencrypted.
        return filePath.Contains("Backup") == false && filePath.Contains("QualityControl") == false;
    }

    private static bool IsKeyFile(string filePath)
    {
        return filePath.Contains("Encryption.key");
    }

    private async Task MergeKeyFile(Stream memStream)
    {
        using var backupKeyFile = KeyFile.Read(memStream, false);

        // With no local key file, a new one is created from the backup's old certificates and
        // database keys.
        if (_sourceFileProvider.KeyFile == null || !SystemFile.Exists(_sourceFileProvider.KeyFilePath))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_sourceFileProvider.KeyFilePath)!);
            await using var newFileStream = SystemFile.Open(_sourceFileProvider.KeyFilePath, FileMode.CreateNew,
                FileAccess.ReadWrite, FileShare.None);
            KeyFile.WriteNew(newFileStream, null, null,
                backupKeyFile.OldCertificates, backupKeyFile.DbKeys);
        }
        else
        {
            var missingCertificates =
                new List<X509Certificate2>();
            // A backup certificate counts as already present when its thumbprint matches any local
            // old certificate or the active one; only the rest are added.
            foreach (var backupCertificate in backupKeyFile.OldCertificates)
            {
                if (_sourceFileProvider.KeyFile.OldCertificates.Any(i => i.Thumbprint == backupCertificate.Thumbprint))
                {
                    // Certificate exists
                }
                else if (_sourceFileProvider.KeyFile.ActiveCertificate?.Thumbprint == backupCertificate.Thumbprint)
                {
                    // Certificate is active certificate
                }
                else
                {
                    missingCertificates.Add(backupCertificate);
                }
            }

            // Database keys are matched by key name alone, so local values are kept for names that
            // already exist; the query is evaluated only when the dictionary is built below.
            var missingDbKeys = backupKeyFile.DbKeys.Where(sourceKey =>
                _sourceFileProvider.KeyFile.DbKeys.ContainsKey(sourceKey.Key) == false);
            await using var keyFileStream = SystemFile.Open(_sourceFileProvider.KeyFilePath, FileMode.Open,
                FileAccess.ReadWrite, FileShare.None);
            KeyFile.Add(keyFileStream, missingCertificates, new Dictionary<string, byte[]>(missingDbKeys));
        }
    }
}
