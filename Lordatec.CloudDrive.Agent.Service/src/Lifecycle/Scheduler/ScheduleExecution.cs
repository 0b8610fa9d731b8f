/*
 * Background loop that, about once a second, takes the due requests from the scheduler and sends
 * each one in order through a new scope, awaiting each before the next.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Common.UnitOfWork;

namespace Lordatec.CloudDrive.Agent.Service.Lifecycle.Scheduler;

public sealed class ScheduleExecution : BackgroundService
{
    /// <summary>
    /// Typed as the nested interface so this loop reaches only the pop method, which
    /// RequestScheduler implements explicitly.
    /// </summary>
    private readonly IRequestScheduler _requestScheduler;
    private readonly IServiceScopeFactory _scope;
    private readonly ILogger<ScheduleExecution> _logger;

    public ScheduleExecution(
        RequestScheduler requestScheduler, 
        IServiceScopeFactory scope, 
        ILogger<ScheduleExecution> logger)
    {
        _requestScheduler = requestScheduler;
        _scope = scope;

        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            var requests = _requestScheduler.PopNextScheduledRequests();
            
            foreach (var request in requests)
            {
                try
                {
                    await _scope.SendAsync(request, stoppingToken);
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat(e, "Failed to execute scheduled request: {0}", ObjectDetails.For(request));
                }
            }

            await Task.Delay(1000, stoppingToken);
        }
    }

    public interface IRequestScheduler
    {
        List<IRequest> PopNextScheduledRequests();
    }
}
