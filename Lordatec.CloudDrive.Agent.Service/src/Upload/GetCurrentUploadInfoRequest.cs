/*
 * Empty MediatR request answered with the current upload state, errors and pause flag.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class GetCurrentUploadInfoRequest : IRequest<GetCurrentUploadInfoResponse>
{
}
