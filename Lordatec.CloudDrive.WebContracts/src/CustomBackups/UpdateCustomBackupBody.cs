/*
 * Editable backup settings; unlike the creation body, it has no Guid or password field.
 */
namespace Lordatec.CloudDrive.WebContracts.CustomBackups;

public sealed class UpdateCustomBackupBody
{
	public required string BackupName { get; init; }
	public required string SourcePath { get; init; }
	public required string ExcludeFilters { get; init; }
	public required TimeOnly ScheduledTime { get; init; }
}
