/*
 * MediatR request with no payload that asks for the active restore to be cancelled.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

public sealed class CancelRestoreRequest : IRequest
{
}
