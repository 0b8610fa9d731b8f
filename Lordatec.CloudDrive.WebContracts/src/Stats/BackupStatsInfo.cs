/*
 * Storage figures in bytes, the data's file count, and an optional last upload time and
 * corrupted-file count.
 */
namespace Lordatec.CloudDrive.WebContracts.Stats;

public sealed class BackupStatsInfo
{
	public required long AvailableBytes { get; init; }
	public required long UsedBytes { get; init; }
	public required long VistaSoftUsedBytes { get; init; }
	public required int VistaSoftFileCount { get; init; }
	public DateTime? VistaSoftLastUploadUtc { get; init; }
	public int? NumberOfCorruptedFiles { get; init; }
}
