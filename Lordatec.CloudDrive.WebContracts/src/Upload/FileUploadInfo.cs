/*
 * A file's upload details: upload id, source hash, payload size, chunk size, and an array of chunk
 * numbers.
 */
namespace Lordatec.CloudDrive.WebContracts.Upload;

public sealed class FileUploadInfo
{
	public required string UploadId { get; init; }
	public required string SourceFileHash { get; init; }
	public required long PayloadSize { get; init; }
	public required int ChunkSize { get; init; }
	public required int[] Chunks { get; init; } = [];
}
