/*
 * Turns a CancellationToken into a task that becomes canceled when the token is canceled,
 * returning shared preset tasks for tokens that cannot be canceled or are already canceled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Lordatec.Framework.Common
{
    public static class CancellationTokenExtension
    {
        public static Task AsTask(this CancellationToken cancellationToken)
        {
            // A token without a source can never fire, so no completion source is created for it.
            if (!cancellationToken.CanBeCanceled)
                return TaskConstants.Never;

            if (cancellationToken.IsCancellationRequested)
                return TaskConstants.Canceled;

            var taskCompletionSource = new TaskCompletionSource<object?>();
            cancellationToken.Register(taskCompletionSource.SetCanceled);
            var task = taskCompletionSource.Task;
            task.IgnoreResultAndExceptions();

            return task;
        }

        public static Task<T> AsTask<T>(this CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled)
                return TaskConstants<T>.Never;

            if (cancellationToken.IsCancellationRequested)
                return TaskConstants<T>.Canceled;

            var taskCompletionSource = new TaskCompletionSource<T>();
            // Same steps as the non-generic overload; the task can only end canceled, never with a
            // T result.
            cancellationToken.Register(taskCompletionSource.SetCanceled);
            var task = taskCompletionSource.Task;
            task.IgnoreResultAndExceptions();

            return task;
        }
    }
}
