/*
 * Request with no data that triggers the same version update as service start.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class UpdateVistaSoftVersionRequest : IRequest
{
}
