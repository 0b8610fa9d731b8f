/*
 * Notification that carries a LinkStatus document to its handlers.
 */
namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public sealed class LinkedToLordatecIdNotification : INotification
    {
        public required LinkStatus LinkStatus { get; init; }
    }
}
