/*
 * Calls the VistaSoft source-file provider's Initialize when MediatR publishes a
 * ServiceStartingNotification, then returns a completed task.
 */
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

/// <summary>
///     Connects to the VistaSoft application during service startup.
/// </summary>
public sealed class ConnectOnStartingHandler : INotificationHandler<ServiceStartingNotification>
{
    private readonly VistaSoftSourceFileProvider _sourceFileProvider;

    public ConnectOnStartingHandler(VistaSoftSourceFileProvider sourceFileProvider)
    {
        this._sourceFileProvider = sourceFileProvider;
    }

    public Task Handle(ServiceStartingNotification notification, CancellationToken ct)
    {
        // Initialize runs synchronously, so any exception it throws leaves Handle directly instead
        // of faulting the returned task.
        this._sourceFileProvider.Initialize();
        return Task.CompletedTask;
    }
}
