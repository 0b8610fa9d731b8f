using Lordatec.CloudDrive.Common.Documents;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor;

/// <summary>
/// The stored downloads of a restore with the figures of what is still to download.
/// </summary>
public interface IFileDownloadRepository : IRepository<FileDownload>
{
    Task<(int count, long total)> GetCountAndSizeOfFilesToDownloadAsync();
}
