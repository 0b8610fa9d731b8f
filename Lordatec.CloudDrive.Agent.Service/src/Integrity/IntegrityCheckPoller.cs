/*
 * Keeps one due-check request pending in the shared scheduler, set either for now or one hour
 * ahead. Scheduling replaces the previous request by cancelling its remembered id, under a lock.
 */
using Lordatec.CloudDrive.Agent.Service.Lifecycle.Scheduler;

namespace Lordatec.CloudDrive.Agent.Service.Integrity;

public sealed class IntegrityCheckPoller
{
    private readonly RequestScheduler _requestScheduler;
    private readonly object _lock;
    /// <summary>
    /// Not cleared on cancel or after the scheduler pops the request, so a later cancel of that
    /// stale id finds nothing and does nothing.
    /// </summary>
    private Guid? _requestUid;

    public IntegrityCheckPoller(RequestScheduler requestScheduler)
    {
        _requestScheduler = requestScheduler;
        _lock = new object();
    }

    public void PollNow()
    {
        PollCheckAt(SystemTime.Now());
    }

    public void PollLater()
    {
        PollCheckAt(SystemTime.Now().AddHours(1));
    }

    private void PollCheckAt(DateTime pollingTime)
    {
        lock (_lock)
        {
            if (_requestUid.HasValue)
            {
                _requestScheduler.Cancel(_requestUid.Value);
            }

            _requestUid = _requestScheduler.Schedule(new CheckIfIntegrityCheckIsDueRequest(), pollingTime);
        }
    }

    public void CancelPolling()
    {
        lock (_lock)
        {
            if (_requestUid.HasValue)
            {
                _requestScheduler.Cancel(_requestUid.Value);
            }
        }
    }
}
