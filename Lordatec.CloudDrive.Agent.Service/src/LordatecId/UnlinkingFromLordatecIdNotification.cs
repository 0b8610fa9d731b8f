/*
 * Notification with no data, published before deprovisioning and unlinking begin.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class UnlinkingFromLordatecIdNotification : INotification
{
}
