namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    /// Asks VistaSoft to release the target directory of a restore; null when it did.
    /// </summary>
    public interface IShutdownVistaSoft
    {
        Task<RestoreError?> ShutDownAsync(string targetPath, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Lets VistaSoft start again; on success tells whether its encryption must be activated again.
    /// </summary>
    public interface IStartupVistaSoft
    {
        Task<(RestoreError error, bool? encryptionEnabled)> StartUpAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Hands the downloaded data in the target directory to VistaSoft, which restores its database
    /// from it.
    /// </summary>
    public interface IRestoreVistaSoft
    {
        Task<(RestoreError error, RestoreWarning restoreWarning)> RestoreAsync(string targetPath, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Writes a restored file where VistaSoft expects it, checking its hash, and checks a written
    /// file again.
    /// </summary>
    public interface IOpenRestoreFile
    {
        Task WriteAsync(string filePath, string hash, Func<Stream, CancellationToken, Task> writeFile, CancellationToken ct);

        bool VerifyFile(string filePath, long filePayloadSize, string fileSourceFileHash);
    }
}
