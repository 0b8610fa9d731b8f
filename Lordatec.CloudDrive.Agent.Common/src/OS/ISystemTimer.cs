/*
 * Timer abstraction plus factory delegates; TimerFactory also passes a context object, and Change
 * sets a new due time and period.
 */
namespace Lordatec.CloudDrive.Agent.Common.OS;

public delegate ISystemTimer SimpleTimerFactory(TimerCallback callback, TimeSpan dueTime, TimeSpan period);
public delegate ISystemTimer TimerFactory(object? context, TimerCallback callback, TimeSpan dueTime, TimeSpan period);

public interface ISystemTimer : IDisposable
{
    void Change(TimeSpan dueTime, TimeSpan period);
}
