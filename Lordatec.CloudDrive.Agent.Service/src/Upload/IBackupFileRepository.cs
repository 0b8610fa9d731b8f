using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Common.Documents;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// The stored backup files with the queries of the upload state and its errors.
/// </summary>
public interface IBackupFileRepository : IRepository<BackupFile>
{
    /// <summary>
    /// Files still to upload, their bytes, and the count of all files.
    /// </summary>
    Task<(int count, long total, int totalFileCount)> GetCountAndSizeOfFilesToUploadAsync();

    /// <summary>
    /// The permanent errors, one grouping per error type.
    /// </summary>
    Task<List<ErrorGrouping>> GetErrorsGroupedByTypeAsync();

    /// <summary>
    /// The permanent errors of one type (the full type name), newest first, at most <paramref name="maxCount"/>.
    /// </summary>
    Task<IEnumerable<UploadError>> GetUploadErrorsOfTypeAsync(string errorType, int maxCount);
}
