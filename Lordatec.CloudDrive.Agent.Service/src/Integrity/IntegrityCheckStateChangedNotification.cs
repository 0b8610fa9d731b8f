/*
 * Published by the process when a run starts and again when it ends.
 */
namespace Lordatec.CloudDrive.Agent.Service.Integrity;

public sealed class IntegrityCheckStateChangedNotification : INotification
{
    public required IntegrityCheckStateChange StateChange { get; init; }
}
