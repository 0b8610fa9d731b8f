/*
 * Describes one file's chunked upload; the file counts as uploaded when the set of received chunk
 * numbers is as large as the chunk count.
 */
namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class UploadInfo
{
    public required string UploadId { get; init; }

    public required string SourceFileHash { get; init; }

    public required long PayloadSize { get; init; }

    public required int ChunkSize { get; init; }

    public required HashSet<int> Chunks { get; init; }

    public bool IsUploaded => ChunkCount == Chunks.Count;

    /// <summary>
    /// Ceiling division, e.g. payload 10 with chunk size 4 gives 2 + 1 = 3 chunks; a ChunkSize of
    /// zero throws DivideByZeroException.
    /// </summary>
    public int ChunkCount => (int)(PayloadSize / ChunkSize + (PayloadSize % ChunkSize > 0 ? 1 : 0));
}
