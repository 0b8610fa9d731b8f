namespace Lordatec.CloudDrive.Agent.Service.LiteDb;

using BackupErrors;
using Upload;

public sealed class BackupFileRepository(LiteDbSession session)
    : Repository<BackupFile>(session), IBackupFileRepository
{
    /// <summary>
    /// count and total cover only files not yet uploaded, while totalFileCount counts every file in
    /// the collection. All three are read in one session call under the same lock.
    /// </summary>
    public Task<(int count, long total, int totalFileCount)> GetCountAndSizeOfFilesToUploadAsync()
    {
        return Session.DoWithCollectionAsync<BackupFile, (int, long, int)>(col =>
        {
            var info = col.Query()
                .Where(f => !f.IsUploaded)
                .Select("{ count: COUNT(*), total: SUM(*.FileSize) }")
                .Single();
            return (info["count"].AsInt32, info["total"].AsInt64, col.Count());
        });
    }

    public Task<List<ErrorGrouping>> GetErrorsGroupedByTypeAsync()
    {
        return Session.DoWithCollectionAsync<BackupFile, List<ErrorGrouping>>(col =>
        {
            var groupings = new List<ErrorGrouping>();
            groupings.AddErrors(col.Find(f => f.HasPermanentError).Select(f => f.Error!));
            return groupings;
        });
    }

    /// <summary>
    /// Filtering comes before sorting, so this returns the newest maxCount errors of that type. A
    /// maxCount of zero gives an empty list.
    /// </summary>
    public Task<IEnumerable<UploadError>> GetUploadErrorsOfTypeAsync(string errorType, int maxCount)
    {
        return Session.DoWithCollectionAsync<BackupFile, IEnumerable<UploadError>>(col =>
            col.Find(f => f.HasPermanentError && f.ErrorType == errorType)
                .Select(f => f.Error!)
                .OrderByDescending(e => e.OccurredAt)
                .Take(maxCount)
                .ToList());
    }
}
