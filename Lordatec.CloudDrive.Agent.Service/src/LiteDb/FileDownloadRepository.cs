/*
 * Counts the FileDownload documents not yet marked downloaded and sums their PayloadSize, using
 * one LiteDB aggregate query run inside the session's collection callback.
 */
namespace Lordatec.CloudDrive.Agent.Service.LiteDb;

using Restore.Processor;
using LiteDB;

public sealed class FileDownloadRepository(LiteDbSession session)
    : Repository<FileDownload>(session), IFileDownloadRepository
{

    public async Task<(int count, long total)> GetCountAndSizeOfFilesToDownloadAsync()
    {
        var (count, total) = await Session.DoWithCollectionAsync<FileDownload, (int, long)>(col =>
        {
            var info = col.Query()
                .Where(f=>!f.IsDownloaded)
                .Select("{ count: COUNT(*), total: SUM(*.PayloadSize) }")
                .Single();
            return (info["count"].AsInt32, info["total"].AsInt64);
        });
        return (count, total);
    }
}
