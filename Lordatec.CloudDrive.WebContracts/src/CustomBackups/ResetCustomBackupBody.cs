/*
 * Supplies the new backup Guid and the new password for a reset.
 */
namespace Lordatec.CloudDrive.WebContracts.CustomBackups;

public sealed class ResetCustomBackupBody
{
	public required Guid NewBackupUid { get; init; }
	public required string NewPassword { get; init; }
}
