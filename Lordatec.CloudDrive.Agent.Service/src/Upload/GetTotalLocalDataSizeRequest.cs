using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
/// Represents an object to retrieve the total size of all local data.
/// </summary>
public sealed class GetTotalLocalDataSizeRequest : IRequest<long>;
