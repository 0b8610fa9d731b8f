/*
 * Mirrors the service lifecycle and application state into the shared memory the tray reads, by
 * queueing writes on SharedMemoryWriter that run on commit. Starting creates the block as
 * Uninitialized. Started computes the current state and writes a new record with the service URL.
 * State changes update only the state, and stopping resets the block to Uninitialized. State
 * changes that arrive while the block is still Uninitialized are dropped, so no state is reported
 * before Started has written the URL.
 */
using Lordatec.CloudDrive.Agent.Common.Ipc;
using Lordatec.CloudDrive.Agent.Service.Application;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.TrayIpc;

public sealed class AgentDataPublisher(SharedMemoryWriter writer, ApplicationStateManager appStateManager)
    : INotificationHandler<ServiceStartingNotification>, INotificationHandler<ServiceStoppingNotification>,
        INotificationHandler<ServiceStartedNotification>, INotificationHandler<ApplicationStateChangedNotification>
{
    /// <summary>
    /// Each ApplicationState maps to the AgentData state of the same name; any value without a case
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private static AgentData.State MapApplicationStateToAgentState(ApplicationState state) =>
        state switch
        {
            ApplicationState.Running => AgentData.State.Running,
            ApplicationState.VistaSoftMissing => AgentData.State.VistaSoftMissing,
            ApplicationState.NotLinkedWithLordatecId => AgentData.State.NotLinkedWithLordatecId,
            ApplicationState.NoActiveSubscription => AgentData.State.NoActiveSubscription,
            ApplicationState.UploadFailure => AgentData.State.UploadFailure,
            ApplicationState.RestoreFailure => AgentData.State.RestoreFailure,
            ApplicationState.VistaSoftDataMismatch => AgentData.State.VistaSoftDataMismatch,
            ApplicationState.VistaSoftVersionMismatch => AgentData.State.VistaSoftVersionMismatch,
            ApplicationState.Outdated => AgentData.State.Outdated,
            ApplicationState.LowStorageSpace => AgentData.State.LowStorageSpace,
            ApplicationState.VistaSoftEncryptionDefect => AgentData.State.VistaSoftEncryptionDefect,
            _ => throw new ArgumentOutOfRangeException()
        };

    public Task Handle(ServiceStartingNotification notification, CancellationToken cancellationToken)
    {
        // This must be the only write in its unit of work, because the writer rejects a create
        // combined with an update.
        writer.CreateOnCommit(AgentData.Uninitialized);
        return Task.CompletedTask;
    }

    public Task Handle(ServiceStoppingNotification notification, CancellationToken cancellationToken)
    {
        writer.WriteOnCommit(_ => AgentData.Uninitialized);
        return Task.CompletedTask;
    }

    public async Task Handle(ServiceStartedNotification notification, CancellationToken cancellationToken)
    {
        // The state is recomputed here instead of relying on earlier change notifications, which
        // were dropped while the block was Uninitialized.
        var state = await appStateManager.UpdateState();
        var newState = MapApplicationStateToAgentState(state);
        var url = notification.Url;
        writer.WriteOnCommit(_ => AgentData.CreateNew(url, newState));
    }

    // Writing State upon ApplicationStateChanged notifications
    public Task Handle(ApplicationStateChangedNotification notification, CancellationToken cancellationToken)
    {
        // Map the notification's state to our AgentData.State enumeration
        AgentData.State newState = MapApplicationStateToAgentState(notification.NewState);

        // Use ChangeState method to update the state on commit
        writer.WriteOnCommit(agentData => agentData.ServiceState == AgentData.State.Uninitialized
            ? agentData
            : agentData.ChangeState(newState));

        // Nothing is written yet; the queued function runs when the unit of work commits.
        return Task.CompletedTask;
    }
}
