/*
 * One page of restorable files, with an optional continuation token.
 */
namespace Lordatec.CloudDrive.WebContracts.Restore;

public class RestoreFilesInfo
{
	public required List<RestoreFileInfo> RestoreFiles { get; init; }
	public string? ContinuationToken { get; init; }
}
