/*
 * Abstracts downloading one numbered chunk of a file within a restore.
 */
namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor;

public interface IDownloadChunk
{
	Task<DownloadedChunkData> DownloadAsync(string restoreId, string fileId, int chunkId, CancellationToken cancellationToken);
}
