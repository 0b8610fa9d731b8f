using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// Runs RunUploadLoop requests back to back on a background task until stopped.
/// </summary>
public class UploadLoop
{
    private readonly IServiceScopeFactory _scopes;

    private readonly object _syncRoot = new();

    private CancellationTokenSource? _cancellation;

    private Task _currentUploadLoop;

    public UploadLoop(IServiceScopeFactory scopes)
    {
        _scopes = scopes;
        _currentUploadLoop = Task.CompletedTask;
    }

    /// <summary>
    ///     Start or wait for the upload loop.
    /// </summary>
    public virtual void Start()
    {
        lock (_syncRoot)
        {
            // A loop that is running and not being cancelled is left alone; one that is still
            // winding down after Stop fails the state check below instead of being restarted.
            if (!_currentUploadLoop.IsCompleted && _cancellation?.IsCancellationRequested == false)
            {
                return;
            }

            Check.State(_currentUploadLoop.IsCompleted);

            _cancellation = new CancellationTokenSource();

            _currentUploadLoop = Run(_cancellation.Token);
        }
    }

    /// <summary>
    ///     Stop the upload loop. This call is not synchronous and does not wait for the loop to stop.
    /// </summary>
    /// <returns>Task that will complete once the loop has stopped.</returns>
    public virtual Task Stop()
    {
        lock (_syncRoot)
        {
            _cancellation?.Cancel();
            return _currentUploadLoop;
        }
    }

    private async Task Run(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // Each iteration runs in a fresh scope so per-iteration services are not
                    // shared.
                    await _scopes.SendAsync(new RunUploadLoop.Request(), ct);
                }
                catch (OperationCanceledException)
                {
                    // interrupt the loop and go into wait state
                }
                catch (Exception)
                {
                    try
                    {
                        // if the error is not handled we still shouldn't spam the log file with unendurable speed
                        await Task.Delay(TimeSpan.FromSeconds(30), ct);
                    }
                    catch (OperationCanceledException)
                    {
                        // interrupt the wait state and stop the loop
                    }
                }
            }
        }
        finally
        {
            // Clearing the source under the lock lets Start see that no live loop owns a token.
            lock (_syncRoot)
            {
                _cancellation!.Dispose();
                _cancellation = null;
            }
        }
    }
}
