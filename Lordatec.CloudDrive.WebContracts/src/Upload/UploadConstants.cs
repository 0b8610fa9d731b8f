/*
 * Shared upload settings: a chunk size of 4 * 1024 * 1024 = 4,194,304 bytes, the upload route
 * pieces, and the names of a chunk's content parts.
 */
namespace Lordatec.CloudDrive.WebContracts.Upload;

public static class UploadConstants
{
	// 4 MB May be the maximum chunk size with which the encryption stream works.
	public const int ChunkSize = 4 * 1024 * 1024;
	public const string UploadFileRoute = "upload";
	/// <summary>
	/// UploadChunkUri fills this pattern below the upload route, so UploadChunkUri("u1", 0) gives
	/// the relative Uri upload/u1/chunk0.
	/// </summary>
	public const string UploadChunkRoute = "{uploadId}/chunk{chunkId}";
	/// <summary>
	/// Part names for a chunk's content: hash, data stream, nonce and tag, with the stream's file
	/// name built from the chunk{0} format.
	/// </summary>
	public const string UploadHashContentName = "hashOfChunk";
	public const string UploadStreamContentName = "file";
	public const string UploadStreamContentFileNameFormat = "chunk{0}";
	public const string UploadNonceContentName = "nonce";
	public const string UploadTagContentName = "tag";

	public static Uri UploadChunkUri(string uploadId, int chunkId)
		=> new($"{UploadFileRoute}/{uploadId}/chunk{chunkId}", UriKind.Relative);
}
