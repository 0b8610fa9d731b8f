/*
 * MediatR command to initialize uploads, carrying its required cause.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class InitializeUploadsRequest : IRequest
{
   public required UploadsInitializationCause Cause { get; init; }
}
