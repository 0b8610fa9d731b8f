/*
 * Pairs the server-reported check state with whether a check is running locally.
 */
namespace Lordatec.CloudDrive.Agent.Service.Integrity;

public sealed class IntegrityCheckStateInfo
{
    public required IntegrityCheckStateBrief CheckState { get; init; }
    public required bool IsRunning { get; init; }
}
