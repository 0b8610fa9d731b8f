namespace Lordatec.Framework.Common
{
    /// <summary>
    /// For tasks that run on without being awaited.
    /// </summary>
    public static class TaskExtension
    {
        private static Func<Exception, bool>? _unhandledExceptionHandler;

        /// <summary>
        /// Sets the handler that gets the exceptions of tasks passed to <see cref="IgnoreResult"/>;
        /// like <see cref="AggregateException.Handle"/>, it returns whether it dealt with one.
        /// </summary>
        public static void InstallUnhandledExceptionHandler(Func<Exception, bool> handler)
        {
            Check.ArgumentNotNull(handler, nameof(handler));

            _unhandledExceptionHandler = handler;
        }

        /// <summary>
        /// Lets the task run on without awaiting it. If it fails, its exceptions go to the installed
        /// handler; those the handler does not deal with (or all, with no handler) stay unobserved.
        /// </summary>
        public static void IgnoreResult(this Task task)
        {
            Check.ArgumentNotNull(task, nameof(task));

            task.ContinueWith(t =>
                {
                    var handler = _unhandledExceptionHandler;
                    if (handler != null)
                        t.Exception!.Handle(handler);
                },
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Lets the task run on without awaiting it; an exception it ends with is observed and
        /// dropped.
        /// </summary>
        public static void IgnoreResultAndExceptions(this Task task)
        {
            Check.ArgumentNotNull(task, nameof(task));

            task.ContinueWith(t => _ = t.Exception,
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }
    }
}
