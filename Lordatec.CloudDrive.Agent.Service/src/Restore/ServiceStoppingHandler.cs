/*
 * Stops the shared RestoreProcess when the service raises its stopping notification. Handle awaits
 * Stop and does not pass on the notification's cancellation token.
 */
using MediatR;

using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

/// <summary>
/// Stops the restore process when <see cref="ServiceStoppingNotification"/> is received.
/// </summary>
public sealed class ServiceStoppingHandler : INotificationHandler<ServiceStoppingNotification>
{
	private readonly RestoreProcess _process;

	public ServiceStoppingHandler(RestoreProcess process)
	{
		_process = process;
	}

	public async Task Handle(ServiceStoppingNotification notification, CancellationToken cancellationToken)
	{
		await _process.Stop();
	}
}
