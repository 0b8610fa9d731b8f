using System;
using System.Threading;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.Framework;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   A <see cref="RestoreStage"/> that downloads all required information
    ///   to execute a restore.
    /// </summary>
    public sealed class PrepareRestoreStage
        : RestoreStage
    {
        /// <summary>
        ///   The <see cref="ExecuteRestoreStageHandler"/> for the <see cref="PrepareRestoreStage"/>.
        /// </summary>
        public sealed class Handler
            : ExecuteRestoreStageHandler<PrepareRestoreStage>
        {
            private readonly IServiceScopeFactory _scopes;
            private readonly IStartRestore _startRestore;

            /// <summary>
            ///   Creates a new <see cref="Handler"/>.
            /// </summary>
            /// <param name="restores">
            ///   The document repository which contains the <see cref="ActiveRestore"/> which must be upserted.
            /// </param>
            /// <param name="publisher">
            ///   The mediator which is used to publish notifications about completed restore stages.
            /// </param>
            /// <param name="startRestore">
            ///   The service which prepares a restore transaction on the server.
            /// </param>
            /// <param name="scopes">
            ///   The <see cref="IServiceScopeFactory"/> which is used to create new unit of works
            ///   for persisting operations.
            /// </param>
            /// <param name="log">
            ///   The logger used by the handler.
            /// </param>
            public Handler(IRepository<ActiveRestore> restores, IPublisher publisher, IStartRestore startRestore, IServiceScopeFactory scopes, ILogger<Handler> log)
                : base(restores, publisher, log)
            {
                _startRestore = startRestore;
                _scopes = scopes;
            }


            /// <inheritdoc />
            protected override async Task<RestoreError?> PerformStage(ExecuteRestoreStageRequest<PrepareRestoreStage> request, CancellationToken cancellationToken)
            {
                // Start restore on the server and receive the transaction ID and UID of the VistaSoft database that we are going to restore
                var restoreInfo = await _startRestore.StartRestoreAsync(cancellationToken);

                // A null continuation token on entry requests the first page of the file list.
                string? restoreContinuationToken = null;
                try
                {
                    do
                    {
                        // Receive a list of files that should be restored
                        var restoreFilesInfo = await _startRestore.GetRestoreFiles(restoreInfo.Id, restoreContinuationToken, cancellationToken);
                        var restoreFiles = restoreFilesInfo.RestoreFiles;

                        // Save list in database for further processing
                        await _scopes.RunInNewScopeAsync<IRepository<FileDownload>>(fileDownloads =>
                            StoreFilesToDownload(fileDownloads, restoreFiles));

                        restoreContinuationToken = restoreFilesInfo.ContinuationToken;
                        
                    } while /* Until whole file list is downloaded */ (restoreContinuationToken != null);
                }
                finally
                {
                    // Update state about the restore
                    var activeRestore = await LoadActiveRestore();
                    // The ID is set after the file list is stored (this session's database lock
                    // would block the scopes that store it), and also when storing it fails, so
                    // the stage then still gets the finalize rollback.
                    activeRestore.CloudRestoreId = restoreInfo.Id;
                    activeRestore.VistaSoftDataUid = restoreInfo.VistaSoftDataUid;
                }

                return null;
            }

            private static async Task StoreFilesToDownload(IRepository<FileDownload> fileDownloads,
                System.Collections.Generic.List<CloudDrive.WebContracts.Restore.RestoreFileInfo> restoreFiles)
            {
                foreach (var restoreFileInfo in restoreFiles)
                {
                    // An upsert by the cloud file ID lets a rerun of this stage overwrite earlier
                    // records instead of duplicating them.
                    await fileDownloads.UpsertAsync(new FileDownload
                    {
                        Id = restoreFileInfo.Id,
                        PathName = restoreFileInfo.PathName,
                        SourceFileHash = restoreFileInfo.SourceFileHash,
                        ChunkSize = restoreFileInfo.ChunkSize,
                        PayloadSize = restoreFileInfo.PayloadSize,
                        SenderPublicKey = Convert.FromBase64String(restoreFileInfo.SenderPublicKey),
                    });
                }
            }
        }


        /// <inheritdoc />
        public override ExecuteRestoreStageRequest CreateRequest(ActiveRestore activeRestore)
        {
            return new ExecuteRestoreStageRequest<PrepareRestoreStage>
            {
                StageId = Id,
            };
        }

        /// <inheritdoc />
        public override RestoreStage? CreateRollbackStage(ActiveRestore activeRestore)
        {
            // A finalize rollback is added only when the restore was registered in the cloud, that
            // is, when the ID is set.
            return activeRestore.CloudRestoreId == null
                ? null
                : new FinalizeRestoreStage { CompleteOnError = true };
        }
    }
}
