/*
 * Restore route strings: the templates are relative to the restore base, while the helpers add the
 * restore/ prefix.
 */
namespace Lordatec.CloudDrive.WebContracts.Restore;

public static class RestoreRoutes
{
	public const string Restores = "restore";
	public const string RestoreTemplate = "{restoreId}";
	public const string RestoreFilesTemplate = "{restoreId}/files";
	public const string RestoreFilesContinuationTokenHeader = "X-Continuation-Token";
	public const string DownloadChunkTemplate = "{restoreId}/{fileId}/chunk{chunkId}";

	public static string Restore(string id)
		=> Restores + '/' + id;

	public static string RestoreFiles(string id)
		=> $"{Restores}/{id}/files";

	/// <summary>
	/// DownloadChunk("r1", "f2", 5) builds on Restore("r1") and gives restore/r1/f2/chunk5.
	/// </summary>
	public static string DownloadChunk(string restoreId, string fileId, int chunkId)
		=> $"{Restore(restoreId)}/{fileId}/chunk{chunkId}";
}
