/*
 * State reported by the server; the manager reads only CheckIsDue when deciding whether to start.
 */
namespace Lordatec.CloudDrive.Agent.Service.Integrity;

public sealed class IntegrityCheckStateBrief
{
    public bool CheckIsDue { get; init; }
    public DateTime? NextExecution { get; init; }
    public DateTime? LastFinished { get; init; }
    public int? LastFindingsCount { get; init; }
}
