using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   A <see cref="IRequest{TResponse}"/> which returns the current <see cref="FileTransferState"/> for restore downloads.
    /// </summary>
    public sealed class GetDownloadStateRequest
        : IRequest<FileTransferState>
    {

    }
}
