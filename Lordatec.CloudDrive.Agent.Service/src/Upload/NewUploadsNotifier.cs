/*
 * Lets a waiter await a signal that new uploads exist, using an auto-reset event exposed as a
 * cancellable task.
 */
namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class NewUploadsNotifier : IDisposable
{
   private readonly AutoResetEvent _uploadsAvailable = new AutoResetEvent(false);

   public Task WaitForNewUploads(CancellationToken ct)
   {
      return TaskFromWaitHandle(_uploadsAvailable, ct);
   }

   private static Task<bool> TaskFromWaitHandle(WaitHandle waitHandle, CancellationToken cancellationToken)
   {
      var tcs = new TaskCompletionSource<bool>();
      // The one-shot thread-pool wait completes the task with true when signalled; because the
      // event auto-resets, each Set releases one wait.
      var registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(
         waitHandle,
         (state, timedOut) => ((TaskCompletionSource<bool>)state).TrySetResult(!timedOut),
         tcs,
         Timeout.Infinite,
         true);

      // Cancelling unregisters the wait and cancels the task; the TrySet calls let signal or
      // cancel, whichever comes first, win without throwing.
      cancellationToken.Register(() =>
      {
         registeredWaitHandle.Unregister(null);
         tcs.TrySetCanceled();
      });

      return tcs.Task;
   }

   public void NotifyNewUploadsAvailable() => _uploadsAvailable.Set();

   public void Dispose() => _uploadsAvailable.Dispose();
}
