/*
 * Sets a backup's initialized flag and, optionally, its restore path.
 */
namespace Lordatec.CloudDrive.WebContracts.CustomBackups;

public sealed class InitializeCustomBackupBody
{
	public required bool IsInitialized { get; init; }
	public required string? RestorePath { get; init; }
}
