namespace Lordatec.CloudDrive.Agent.Service.UI;

/// <summary>
/// A screen receives the notification after the unit of work that published it commits
/// (see <see cref="ScreenNotificationQueue"/>).
/// </summary>
public interface IObserveNotification<in TNotification> where TNotification : INotification
{
    void On(TNotification notification);
}

public interface IObserveNotificationAsync<in TNotification> where TNotification : INotification
{
    Task On(TNotification notification);
}
