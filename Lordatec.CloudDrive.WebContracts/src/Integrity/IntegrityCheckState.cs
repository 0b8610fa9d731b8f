/*
 * Integrity check schedule status; no property is required, so unset ones stay false or null.
 */
namespace Lordatec.CloudDrive.WebContracts.Integrity;

public sealed class IntegrityCheckState
{
	public bool CheckIsDue { get; init; }
	public DateTime? LastFinished { get; init; }
	public int? LastFindingsCount { get; init; }
	public DateTime? NextCheckExecution { get; init; }
}
