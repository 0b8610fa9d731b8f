/*
 * Pause gate for uploads that starts out paused. Pause and Resume flip a manual-reset event and
 * publish an UploadPausedNotification carrying the new state, and WaitUntilFree completes once the
 * event is set or the token is cancelled.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Common.UnitOfWork;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class UploadLoopPause : IDisposable
{
    private readonly IServiceScopeFactory _scopes;

    private readonly ILogger<UploadLoopPause> _log;

    private readonly ManualResetEventSlim _loopEnabled = new(false);

    public UploadLoopPause(IServiceScopeFactory scopes, ILogger<UploadLoopPause> log)
    {
        _scopes = scopes;
        _log = log;
    }

    public bool IsPaused => !_loopEnabled.IsSet;

    public async Task WaitUntilFree(CancellationToken ct)
    {
        if (_loopEnabled.IsSet)
        {
            return;
        }

        RegisteredWaitHandle? toUnregister = null;
        var tokenRegistration = new CancellationTokenRegistration();
        try
        {
            var tcs = new TaskCompletionSource<object?>();
            // The thread pool waits on the handle once and completes the task when the event is
            // set, so no thread is blocked while paused.
            toUnregister = ThreadPool.RegisterWaitForSingleObject(_loopEnabled.WaitHandle,
                (_, _) => tcs.TrySetResult(null), null, Timeout.Infinite, true);
            // Cancellation ends the await with a TaskCanceledException.
            tokenRegistration = ct.Register(() => tcs.TrySetCanceled());

            await tcs.Task;
        }
        finally
        {
            // Both the pool wait and the token callback are removed, so a later Set or cancel
            // cannot touch this finished wait.
            toUnregister?.Unregister(null);
            await tokenRegistration.DisposeAsync();
        }
    }

    public void Pause(CancellationToken ct)
    {
        if (IsPaused)
        {
            return;
        }

        // The event is reset before publishing, so waiters are held back even if publishing fails;
        // the Wait blocks until the notification is sent or throws on cancellation.
        _loopEnabled.Reset();
        _scopes.PublishAsync(new UploadPausedNotification { IsPaused = true }, ct)
            .Wait(ct);
        _log.Info("UploadLoopPause.Pause");
    }

    public void Resume(CancellationToken ct)
    {
        // Unlike Pause, Resume has no state check and publishes on every call.
        _loopEnabled.Set();
        _scopes.PublishAsync(new UploadPausedNotification { IsPaused = false }, ct)
            .Wait(ct);
        _log.Info("UploadLoopPause.Resume");
    }

    public void Dispose()
    {
        _loopEnabled.Dispose();
    }
}
