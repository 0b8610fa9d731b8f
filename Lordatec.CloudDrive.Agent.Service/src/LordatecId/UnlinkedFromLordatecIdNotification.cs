/*
 * Notification with no data, published after the unlinked status has been saved.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public class UnlinkedFromLordatecIdNotification : INotification
{
}
