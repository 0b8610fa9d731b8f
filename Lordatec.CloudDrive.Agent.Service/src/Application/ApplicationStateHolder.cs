/*
 * Keeps the last known application state in memory, starting as not linked, and reports whether an
 * update really changed it, so only transitions get published.
 */
namespace Lordatec.CloudDrive.Agent.Service.Application;

public sealed class ApplicationStateHolder
{
    private readonly object _lock = new();
    private ApplicationState _currentState = ApplicationState.NotLinkedWithLordatecId;

    public bool UpdateState(ApplicationState newState)
    {
        lock (_lock)
        {
            if (newState == _currentState)
            {
                return false;
            }

            _currentState = newState;
            return true;
        }
    }
}
