/*
 * Runs one integrity check at a time as a background task; the presence of a cancellation source
 * means running. Start launches Run under a lock. Stop cancels and returns the current task so
 * callers can await the end of the run. Run cancels pending polls, publishes Started and sends the
 * check request through a new scope. It then always schedules a poll an hour out, clears the
 * running state and publishes Cancelled or Finished.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Integrity;

public class IntegrityCheckProcess
{
    private readonly IServiceScopeFactory _scopes;
    private readonly IntegrityCheckPoller _poller;
    private readonly ILogger _logger;
    private readonly object _syncRoot;

    private CancellationTokenSource? _cancellation;
    private Task _currentProcessTask;

    public IntegrityCheckProcess(IServiceScopeFactory scopes, IntegrityCheckPoller poller, ILogger<IntegrityCheckProcess> logger)
    {
        _scopes = scopes;
        _poller = poller;
        _logger = logger;
        _syncRoot = new object();
        _currentProcessTask = Task.CompletedTask;
    }

    public virtual bool IsRunning()
    {
        lock (_syncRoot)
        {
            return _cancellation != null;
        }
    }

    public virtual void Start()
    {
        lock (_syncRoot)
        {
            // Start is rejected while a run is active or its task is unfinished, so callers check
            // IsRunning or await Stop first.
            Check.State(_cancellation == null);
            Check.State(_currentProcessTask.IsCompleted);

            _cancellation = new CancellationTokenSource();
            _currentProcessTask = Run(_cancellation.Token);
        }
    }

    public virtual Task Stop()
    {
        lock (_syncRoot)
        {
            _cancellation?.Cancel(); // disposed in run
            return _currentProcessTask;
        }
    }

    private async Task Run(CancellationToken ct)
    {
        var cancelled = false;
        try
        {
            try
            {
                _poller.CancelPolling();
                await _scopes.PublishAsync(
                    new IntegrityCheckStateChangedNotification { StateChange = IntegrityCheckStateChange.Started }, ct);
                await _scopes.SendAsync(new RunIntegrityCheck.Request(), ct);
            }
            catch (OperationCanceledException)
            {
                _logger.InfoFormat("Integrity check was cancelled");
                cancelled = true;
            }
            catch (Exception e)
            {
                _logger.Error("An exception has occured while executing the integrity check.", e);
                cancelled = true;
            }
        }
        finally
        {
            _poller.PollLater();
            lock (_syncRoot)
            {
                _cancellation?.Dispose();
                _cancellation = null;
            }

            var stateChange = cancelled
                ? IntegrityCheckStateChange.Cancelled
                : IntegrityCheckStateChange.Finished;
            // ct may already be cancelled by Stop, so None is passed to let the final state still
            // be published.
            await _scopes.PublishAsync(
                new IntegrityCheckStateChangedNotification { StateChange = stateChange },
                CancellationToken.None);
        }
    }
}
