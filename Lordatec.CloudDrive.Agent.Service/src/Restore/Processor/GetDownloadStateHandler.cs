using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   Handles a <see cref="GetDownloadStateRequest"/> and creates a <see cref="FileTransferState"/>.
    /// </summary>
    public sealed class GetDownloadStateHandler
        : IRequestHandler<GetDownloadStateRequest, FileTransferState>
    {
        /// <summary>
        /// Only the completion of a single enumeration is awaited; this field is read-only and set
        /// once.
        /// </summary>
        private readonly IFileDownloadRepository FileDownloads;

        /// <summary>
        ///   Creates a new <see cref="GetDownloadStateHandler"/>.
        /// </summary>
        /// <param name="downloads">
        ///   The document repository which contains the <see cref="FileDownload">files to download</see>.
        /// </param>
        public GetDownloadStateHandler(IFileDownloadRepository downloads)
        {
            FileDownloads = downloads;
        }

        /// <inheritdoc />
        public async Task<FileTransferState> Handle(GetDownloadStateRequest request, CancellationToken cancellationToken)
        {
            // The first file that is not yet downloaded is reported as the current file.
            var currentFile = await FileDownloads.Find(d => !d.IsDownloaded).FirstOrDefaultAsync(cancellationToken);
            if (currentFile == null)
            {
                // When nothing is pending, the initial state is returned whether or not any files
                // were ever queued.
                return FileTransferState.CreateInitial();
            }
            
            var (remainingFilesCount, remainingDataSize) = await FileDownloads.GetCountAndSizeOfFilesToDownloadAsync();

            return new FileTransferState
            {
                CurrentPathName = currentFile.PathName,
                CurrentFileSize = currentFile.PayloadSize,
                RemainingFileCount = remainingFilesCount,
                RemainingDataSize = remainingDataSize,
            };
        }
    }
}
