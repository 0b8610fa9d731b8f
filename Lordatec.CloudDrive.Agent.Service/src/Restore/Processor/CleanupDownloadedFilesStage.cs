using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;
using Lordatec.CloudDrive.Agent.Common.Logging;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   A <see cref="RestoreStage"/> that deletes all downloaded restore files.
    /// </summary>
    public sealed class CleanupDownloadedFilesStage
        : RestoreStage
    {
        /// <summary>
        ///   The <see cref="ExecuteRestoreStageRequest"/> for the <see cref="CleanupDownloadedFilesStage"/>.
        /// </summary>
        public sealed class Request
            : ExecuteRestoreStageRequest<CleanupDownloadedFilesStage>
        {
            /// <summary>
            ///   Gets the path where the restore should be written.
            /// </summary>
            public required string TargetPath { get; init; }
        }


        /// <summary>
        ///   The <see cref="ExecuteRestoreStageHandler"/> for the <see cref="CleanupDownloadedFilesStage"/>.
        /// </summary>
        public sealed class Handler
            : ExecuteRestoreStageHandler<CleanupDownloadedFilesStage, Request>
        {
            private readonly IRepository<FileDownload> _downloadedFiles;

            /// <summary>
            ///   Creates a new <see cref="Handler"/>.
            /// </summary>
            /// <param name="restores">
            ///   The document repository which contains the <see cref="ActiveRestore"/> which must be upserted.
            /// </param>
            /// <param name="downloadedFiles">
            ///   The document repository which contains the restored <see cref="FileDownload"/> that must be removed.
            /// </param>
            /// <param name="publisher">
            ///   The mediat which is used to publish notifications about completed restore stages.
            /// </param>
            /// <param name="log">
            ///   The logger used by the handler.
            /// </param>
            public Handler(IRepository<ActiveRestore> restores, IRepository<FileDownload> downloadedFiles, IPublisher publisher, ILogger<Handler> log)
                : base(restores, publisher, log)
            {
                _downloadedFiles = downloadedFiles;
            }


            /// <inheritdoc />
            protected override async Task<RestoreError?> PerformStage(Request request, CancellationToken cancellationToken)
            {
                RestoreError? error = null;
                try
                {
                    // A target directory that is missing is not an error, so the cleanup can run
                    // more than once.
                    if (Directory.Exists(request.TargetPath))
                    {
                        // This deletes recursively, so everything under the target path is
                        // removed, not only the downloaded files.
                        Directory.Delete(request.TargetPath, true);
                    }
                }
                catch (IOException ex)
                {
                    // The IO failure is recorded but does not stop the cleanup; the download
                    // records below are still removed.
                    error = new IOError(request.TargetPath, true, ex);
                }

                // CancellationToken.None is used so that the bookkeeping is always cleared even
                // when the restore is being canceled, leaving no stale download records behind.
                await _downloadedFiles.DeleteAllAsync(cancellationToken: CancellationToken.None);
                return error;
            }
        }


        /// <inheritdoc />
        public override ExecuteRestoreStageRequest CreateRequest(ActiveRestore activeRestore)
        {
            return new Request
            {
                StageId = Id,
                TargetPath = activeRestore.TargetPath,
            };
        }
    }
}
