/*
 * Metadata for one restorable file, with the same five fields as BeginUploadBody plus a derived
 * Id.
 */
namespace Lordatec.CloudDrive.WebContracts.Restore;

public sealed class RestoreFileInfo
{
    string? _id;

	/// <summary>
	/// Id is worked out from PathName on the first read and cached in _id. PathName is init-only,
	/// so the cache never goes stale.
	/// </summary>
	public string Id => _id ??= Common.PathName.Normalize(PathName);
	public required string PathName { get; init; }
	public required string SourceFileHash { get; init; }
	public required long PayloadSize { get; init; }
	public required int ChunkSize { get; init; }
	public required string SenderPublicKey { get; init; }
}
