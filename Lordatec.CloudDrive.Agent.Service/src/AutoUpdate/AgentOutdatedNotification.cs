using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate
{
    /// <summary>
    /// A notification that the agent is outdated
    /// </summary>
    public sealed class AgentOutdatedNotification : INotification
    {
    }
}
