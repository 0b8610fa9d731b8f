/*
 * Holds requests to run at given times in an in-memory list guarded by a lock. ScheduleExecution
 * pops the due ones through the explicitly implemented interface. Schedule returns an id that
 * callers use to cancel or move the entry. Cancel ignores unknown ids, and Reschedule returns
 * false for them.
 */
namespace Lordatec.CloudDrive.Agent.Service.Lifecycle.Scheduler;

public class RequestScheduler : ScheduleExecution.IRequestScheduler
{
    protected readonly List<ScheduledRequest> Requests = [];

    private readonly object _lock = new();

    public Guid Schedule(IRequest request, DateTime scheduledTime, Guid? uid = null)
    {
        lock (_lock)
        {
            // Only a caller-supplied uid is checked for duplicates; generated ones are not.
            Check.Argument(uid == null || Requests.All(r => r.Uid != uid), "UID of the scheduled request is already used");

            var scheduledRequest = new ScheduledRequest
            {
                Uid = uid ?? Guid.NewGuid(),
                Request = request,
                ScheduledTime = scheduledTime
            };

            Requests.Add(scheduledRequest);

            return scheduledRequest.Uid;
        }
    }

    public void Cancel(Guid uid)
    {
        lock (_lock)
        {
            var request = Requests.FirstOrDefault(r => r.Uid == uid);
            if (request != null)
            {
                Requests.Remove(request);
            }
        }
    }

    public void CancelAll<TRequest>() where TRequest : IRequest
    {
        lock (_lock)
        {
            Requests.RemoveAll(r => r.Request is TRequest);
        }
    }

    public bool Reschedule(Guid uid, DateTime newScheduledTime)
    {
        lock (_lock)
        {
            var request = Requests.FirstOrDefault(r => r.Uid == uid);
            if (request == null)
            {
                return false;
            }

            request.ScheduledTime = newScheduledTime;
            return true;
        }
    }
        
    List<IRequest> ScheduleExecution.IRequestScheduler.PopNextScheduledRequests()
    {
        lock (_lock)
        {
            var now = SystemTime.Now();
            
            // Both the copy and the removal use the one captured now, so they agree: a request set
            // for 10:00 is popped on the first pass at or after 10:00.
            var requests = Requests.Where(r => r.ScheduledTime <= now).ToList();
            Requests.RemoveAll(r => r.ScheduledTime <= now);

            return requests.Select(r => r.Request).ToList();
        }
    }
    
    public sealed class ScheduledRequest
    {
        public Guid Uid { get; init; }
        public IRequest Request { get; init; } = null!;
        public DateTime ScheduledTime { get; set; }
    }
}
