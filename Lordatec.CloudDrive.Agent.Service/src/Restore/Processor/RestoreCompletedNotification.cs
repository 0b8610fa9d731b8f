using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   Notifies about a completed restore stage.
    /// </summary>
    public sealed class RestoreCompletedNotification
        : INotification
    {
    }
}
