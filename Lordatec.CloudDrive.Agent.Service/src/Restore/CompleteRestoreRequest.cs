/*
 * Empty MediatR request that CompleteRestoreHandler uses to finalize a finished restore.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

public sealed class CompleteRestoreRequest : IRequest
{
}
