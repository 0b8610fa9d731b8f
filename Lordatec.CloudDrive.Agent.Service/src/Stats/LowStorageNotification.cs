using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Stats;

/// <summary>
/// Notification that indicates the upload size has changed and the check for low storage should be performed again.
/// The message handler decides whether an event must be pushed to the tray which then shows a notification to the user.
/// </summary>
public sealed class LowStorageNotification : INotification
{
}
