using Lordatec.CloudDrive.WebContracts.Restore;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    /// Starts a restore in the cloud and pages through the files it holds.
    /// </summary>
    public interface IStartRestore
    {
        Task<RestoreInfo> StartRestoreAsync(CancellationToken cancellationToken);

        Task<RestoreFilesInfo> GetRestoreFiles(string restoreId, string? continuationToken, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Ends a restore in the cloud.
    /// </summary>
    public interface IFinalizeRestore
    {
        Task FinalizeRestoreAsync(string restoreId, CancellationToken cancellationToken);
    }
}
