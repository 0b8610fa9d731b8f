using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   Notifies about a finished restore.
    /// </summary>
    public sealed class RestoreFinishedNotification
        : INotification
    {
        /// <summary>
        ///   Indicates whether the restore was cancelled.
        /// </summary>
        public bool WasCancelled { get; init; }
    }
}
