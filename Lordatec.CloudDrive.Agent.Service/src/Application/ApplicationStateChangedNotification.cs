/*
 * MediatR notification that carries the state the application has just changed to.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Application;

public sealed class ApplicationStateChangedNotification : INotification
{
    public required ApplicationState NewState { get; init; }
}
