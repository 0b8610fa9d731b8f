using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
///    Represents a request to retrieve the next file that's about to be uploaded.
/// </summary>
public sealed class GetNextFileRequest : IRequest<GetNextFileResponse>;
