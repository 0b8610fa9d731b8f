/*
 * Generic MediatR notification handler that only adds each notification to the shared screen
 * notification queue; screens receive it later, when the queue completes a commit.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public sealed class ScreenNotificationObserver<TNotification>
    : INotificationHandler<TNotification>
    where TNotification : INotification
{
    private readonly ScreenNotificationQueue _notificationQueue;

    public ScreenNotificationObserver(ScreenNotificationQueue notificationQueue)
    {
        _notificationQueue = notificationQueue;
    }

    public Task Handle(TNotification notification, CancellationToken cancellationToken)
    {
        _notificationQueue.Add(notification);
        return Task.CompletedTask;
    }
}
