/*
 * Buffers notifications and, as a resource registered with the ResourceManager, delivers them to
 * screens only when Complete is called with a commit decision; on rollback nothing is delivered.
 * For each buffered notification the screen repository is asked to run, per screen, a synchronous
 * and an async observer chosen by reflection on the notification's runtime type. A lock guards the
 * buffer between concurrent Add calls and Complete.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Common.UnitOfWork;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public sealed class ScreenNotificationQueue : IResource
{
    private readonly ILogger<ScreenNotificationQueue> _logger;

    private readonly List<INotification> _notifications = new();

    private readonly object _lock = new();

    private readonly ScreenRepository _screenRepository;

    public ScreenNotificationQueue(
        ScreenRepository screenRepository,
        ILogger<ScreenNotificationQueue> logger,
        ResourceManager resources)
    {
        _screenRepository = screenRepository;
        _logger = logger;

        resources.RegisterResource(this);
    }

    public void Add(INotification notification)
    {
        lock (_lock)
        {
            _notifications.Add(notification);
        }
    }

    CommitRisk IResource.Risk => CommitRisk.Capricious;

    public Task<CommitOrRollback> PrepareCommitAsync()
    {
        // There is nothing to prepare, so the callback is simply Complete, which later receives
        // the commit or rollback decision.
        return Task.FromResult(new CommitOrRollback(Complete));
    }

    public Task Complete(bool doCommit)
    {
        if (!doCommit)
        {
            return Task.CompletedTask;
        }

        lock (_lock)
        {
            foreach (var toProcess in _notifications)
            {
                // InvokeObservers is async void, so this loop does not wait for screens; delivery
                // can go on after the lock is released.
                InvokeObservers(toProcess);
            }

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// As async void, nothing awaits this method, so the catch below is the only place its
    /// exceptions are seen; they are logged with the notification's type and details.
    /// </summary>
    private async void InvokeObservers(INotification notification)
    {
        try
        {
            /*
                foreach observer that matches (notification : TNotification) in screen:
                    observer.On(notification)
            */
            await Task.WhenAll(
                _screenRepository.InvokeForEach(screen => SelectObserver(screen, notification)),
                _screenRepository.InvokeForEach(screen => SelectAsyncObserver(screen, notification)));
        }
        catch (Exception e)
        {
            _logger.ErrorFormat(e, "Error dispatching '{0} ({1})' to screens", TypeName.For(notification.GetType()),
                ObjectDetails.For(notification));
        }
    }

    private static Func<Task>? SelectAsyncObserver(IScreen screen, INotification notification)
    {
        // The observer interface is closed over the notification's runtime type; a null result
        // means this screen has no such observer.
        var interfaceType = typeof(IObserveNotificationAsync<>).MakeGenericType(notification.GetType());
        if (!interfaceType.IsInstanceOfType(screen))
        {
            return null;
        }

        return () => InvokeAsyncObserver(interfaceType, screen, notification);
    }

    private static Task InvokeAsyncObserver(Type interfaceType, IScreen screen, INotification notification)
    {
        // On is found and invoked through the interface type, so explicit interface
        // implementations are reached as well; an exception thrown by On comes back wrapped in a
        // TargetInvocationException.
        return (Task)interfaceType.GetMethod("On", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)!.Invoke(screen, [notification])!;
    }

    private static Action? SelectObserver(IScreen screen, INotification notification)
    {
        var interfaceType = typeof(IObserveNotification<>).MakeGenericType(notification.GetType());
        if (!interfaceType.IsInstanceOfType(screen))
        {
            return null;
        }

        return () => InvokeObserver(interfaceType, screen, notification);
    }

    private static void InvokeObserver(Type interfaceType, IScreen screen, INotification notification)
    {
        interfaceType.GetMethod("On", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)!.Invoke(screen, [notification]);
    }
}
