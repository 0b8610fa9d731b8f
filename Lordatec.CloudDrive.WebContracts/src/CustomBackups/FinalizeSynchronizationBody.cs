/*
 * Outcome of a sync: the new size if known, a corruption flag, and optional error text.
 */
namespace Lordatec.CloudDrive.WebContracts.CustomBackups;

public sealed class FinalizeSynchronizationBody
{
	public required long? NewBackupSize { get; init; }
	public required bool IsCorrupted { get; init; }
	public required string? ErrorMessage { get; init; }
}
