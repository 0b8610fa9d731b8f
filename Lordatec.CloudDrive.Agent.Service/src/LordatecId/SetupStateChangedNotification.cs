/*
 * MediatR notification with no data; publishing it is the whole message.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class SetupStateChangedNotification : INotification
{
}
