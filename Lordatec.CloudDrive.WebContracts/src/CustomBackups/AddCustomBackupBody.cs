/*
 * Request body for creating a custom backup; the caller picks the backup's Guid itself, and every
 * property must be set.
 */
namespace Lordatec.CloudDrive.WebContracts.CustomBackups;

public sealed class AddCustomBackupBody
{
	public required Guid BackupUid { get; init; }
	public required string BackupName { get; init; }
	public required string SourcePath { get; init; }
	public required string ExcludeFilters { get; init; }
	public required TimeOnly ScheduledTime { get; init; }
	public required string EncryptedPassword { get; init; }
}
