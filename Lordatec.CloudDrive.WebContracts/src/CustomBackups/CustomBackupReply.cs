/*
 * Server's view of one custom backup: the settings from creation plus size, timestamps,
 * initialized and corrupted flags and restore path.
 */
namespace Lordatec.CloudDrive.WebContracts.CustomBackups;

public sealed class CustomBackupReply
{
	public required Guid Uid { get; init; }
	public required string Name { get; init; }
	public required string SourcePath { get; init; }
	public required string ExcludeFilters { get; init; }
	public required TimeOnly ScheduledTime { get; init; }
	public required long TotalSize { get; init; }
	public required DateTime CreatedUtc { get; init; }
	/// <summary>
	/// Required yet nullable, so a backup never synchronized must still be given an explicit null.
	/// </summary>
	public required DateTime? LastSynchronizedUtc { get; init; }
	public required string EncryptedPassword { get; init; }
	public required bool IsInitialized { get; init; } = true;
	public required bool IsCorrupted { get; init; }
	public required string RestorePath { get; init; }
}
