/*
 * Names a restore by its string id and its related data Guid.
 */
namespace Lordatec.CloudDrive.WebContracts.Restore;

public sealed class RestoreInfo
{
	public required string Id { get; init; }
	public required Guid VistaSoftDataUid { get; init; }
}
