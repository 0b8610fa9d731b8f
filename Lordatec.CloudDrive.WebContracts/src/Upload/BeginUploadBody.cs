/*
 * Per-file upload metadata: path, source hash, payload size, chunk size and sender public key, the
 * same fields RestoreFileInfo carries.
 */
namespace Lordatec.CloudDrive.WebContracts.Upload;

public sealed class BeginUploadBody
{
	public required string PathName { get; init; }
	public required string SourceFileHash { get; init; }
	public required long PayloadSize { get; init; }
	public required int ChunkSize { get; init; }
	public required string SenderPublicKey { get; init; }
}
