namespace Lordatec.Framework.Common
{
    /// <summary>
    /// Shared tasks that need no allocation per use.
    /// </summary>
    public static class TaskConstants
    {
        /// <summary>A task that never completes.</summary>
        public static Task Never => TaskConstants<object?>.Never;

        /// <summary>A task that is canceled.</summary>
        public static Task Canceled => TaskConstants<object?>.Canceled;
    }

    public static class TaskConstants<T>
    {
        /// <summary>A task that never completes.</summary>
        public static Task<T> Never { get; } = new TaskCompletionSource<T>().Task;

        /// <summary>A task that is canceled.</summary>
        public static Task<T> Canceled { get; } = Task.FromCanceled<T>(new CancellationToken(true));
    }
}
