using Lordatec.CloudDrive.Common;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor.Errors;
using Lordatec.Framework;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   A <see cref="RestoreStage"/> which downloads all files which are required to
    ///   perform a restore.
    /// </summary>
    public sealed class DownloadFilesStage
        : RestoreStage
    {
        /// <summary>
        ///   The <see cref="ExecuteRestoreStageRequest"/> for the <see cref="DownloadFilesStage"/>.
        /// </summary>
        public sealed class Request
            : ExecuteRestoreStageRequest<DownloadFilesStage>
        {
            /// <summary>
            ///   Gets the ID of the restore on the cloud agent.
            /// </summary>
            public required string RestoreId { get; init; }

            /// <summary>
            ///   Gets the path where the restore should be written.
            /// </summary>
            public required string TargetPath { get; init; }

            /// <summary>
            ///   The UID of the VistaSoft database which was restored.
            /// </summary>
            public required Guid VistaSoftDataUid { get; init; }
        }


        /// <summary>
        ///   The <see cref="ExecuteRestoreStageHandler"/> for the <see cref="DownloadFilesStage"/>.
        /// </summary>
        public sealed class Handler
            : ExecuteRestoreStageHandler<DownloadFilesStage, Request>
        {
            private readonly IRepository<FileDownload> _downloadedFiles;
            private readonly IDownloadChunk _fileDownloader;
            private readonly ICreateDatabaseUidFile _databaseUidFileCreator;
            private readonly IServiceScopeFactory _scopes;
            private readonly Decryptor _decryptor;
            private readonly IOpenRestoreFile _openRestoreFile;

            /// <summary>
            ///   Creates a new <see cref="Handler"/>.
            /// </summary>
            /// <param name="restores">
            ///   The document repository which contains the <see cref="ActiveRestore"/> which must be upserted.
            /// </param>
            /// <param name="downloadedFiles">
            ///   The document repository which contains the restored <see cref="FileDownload"/> that must be upserted.
            /// </param>
            /// <param name="publisher">
            ///   The mediat which is used to publish notifications about completed restore stages.
            /// </param>
            /// <param name="fileDownloader">
            ///   The file downloader, which is used to download the files that should be restored.
            /// </param>
            /// <param name="databaseUidFileCreator">
            ///   The <see cref="ICreateDatabaseUidFile"/> which is used to write the VistavsoftDataUid to the restore directory.
            /// </param>
            /// <param name="scopes">
            ///   The <see cref="IServiceScopeFactory"/> which is used to create new unit of works
            ///   for persisting operations.
            /// </param>
            /// <param name="log">
            ///   The logger used by the handler.
            /// </param>
            /// <param name="decryptor">
            ///   The <see cref="Decryptor"/> which decrypts the payload.
            /// </param>
            /// <param name="openRestoreFile">
            ///   The <see cref="IOpenRestoreFile"/> which is used to gain access to the stream that is used to
            ///   write the restored payload from restore.
            /// </param>
            public Handler(IRepository<ActiveRestore> restores, IRepository<FileDownload> downloadedFiles, IPublisher publisher, IDownloadChunk fileDownloader, ICreateDatabaseUidFile databaseUidFileCreator, IServiceScopeFactory scopes, ILogger<Handler> log, Decryptor decryptor, IOpenRestoreFile openRestoreFile)
                : base(restores, publisher, log)
            {
                _downloadedFiles = downloadedFiles;
                _fileDownloader = fileDownloader;
                _databaseUidFileCreator = databaseUidFileCreator;
                _scopes = scopes;
                _decryptor = decryptor;
                _openRestoreFile = openRestoreFile;
            }


            /// <inheritdoc />
            protected override async Task<RestoreError?> PerformStage(Request request, CancellationToken cancellationToken)
            {
                // Passing a null FileId completes no file and only asks for the first pending file
                // to download.
                var next = await _scopes.SendAsync(new CompleteFileDownload.Request { TargetPath = request.TargetPath, FileId = null }, cancellationToken);

                // On cancellation the loop ends, and the stage throws below instead of continuing
                // to the delete.
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (next.HasNoMoreFiles)
                    {
                        // The UID file is written only after every file was downloaded, so its
                        // presence marks a complete download.
                        var error = _databaseUidFileCreator.CreateVistaSoftDataUidFile(request.TargetPath, request.VistaSoftDataUid);

                        if (error != null)
                        {
                            return error;
                        }

                        break;
                    }

                    var nextFile = next.NextFile;
                    // This throws IOException if PathName leaves the target directory; the base
                    // handler turns that exception into an InternalError.
                    var fileInfo = nextFile!.GetFileInfoFromTargetPath(request.TargetPath);

                    var result = await TryDownloadFile(request, fileInfo, nextFile, cancellationToken);

                    if (result != null)
                    {
                        return result;
                    }

                    
                    // Reporting the finished file and fetching the next one in one request, in its
                    // own scope, persists progress per file, so a restart resumes after the last
                    // completed file.
                    next = await _scopes.SendAsync(new CompleteFileDownload.Request { TargetPath = request.TargetPath, FileId = nextFile!.Id }, cancellationToken);
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Only records of finished files are removed; unfinished ones stay so the download
                // can resume later.
                await _downloadedFiles.DeleteAllAsync(d => d.IsDownloaded, cancellationToken);

                return null;
            }

            private async Task<IOError?> TryDownloadFile(Request request, FileInfo fileInfo, FileDownload nextFile, CancellationToken cancellationToken)
            {
                try
                {
                    // Chunks are written in order from 0 to ChunkCount minus 1, because the
                    // decryptor receives the chunk index for each one.
                    await _openRestoreFile.WriteAsync(fileInfo.FullName, nextFile.SourceFileHash, async (resultStream, ct) =>
                    {
                        var chunkId = 0;

                        while (chunkId < nextFile.ChunkCount)
                        {
                            var chunkData = await _fileDownloader.DownloadAsync(request.RestoreId, nextFile.Id, chunkId, ct);

                            await TryDecryptChunkData(chunkData, nextFile, chunkId, resultStream, ct);

                            chunkId++;
                        }
                    }, cancellationToken);
                }
                catch (IOException ex)
                {
                    // A partly written file is removed so that no truncated file is left behind.
                    try
                    {
                        if (fileInfo.Exists)
                        {
                            fileInfo.Delete();
                        }
                    }
                   
                    catch (Exception) // Ignore any exceptions while deleting the file
                    {
                    }
                    
                    // IO failures become a restore error; all other exceptions are rethrown after
                    // cleanup.
                    return new IOError(fileInfo.FullName, true, ex);
                }
                catch (Exception)
                {
                    // Here a failed delete is not caught and would replace the original exception.
                    if (fileInfo.Exists)
                    {
                        fileInfo.Delete();
                    }
                    throw;
                }

                return null;
            }

            private async Task TryDecryptChunkData(DownloadedChunkData chunkData, FileDownload next, int chunkId, Stream resultStream, CancellationToken ct)
            {
                // The hash is checked on the encrypted bytes before decryption, so corrupted data
                // is rejected before anything is written.
                HashHelper.VerifyHash(chunkData.Data.Content, chunkData.Hash);

                // The normalized path name and chunk index are passed to decryption together with
                // the content, so each chunk must belong to this file and this position.
                await _decryptor.DecryptAsync(chunkData.Data, PathName.Normalize(next.PathName), chunkId, next.SenderPublicKey, resultStream, ct);
            }
        }

        /// <inheritdoc />
        public override ExecuteRestoreStageRequest CreateRequest(ActiveRestore activeRestore)
        {
            var restoreId = activeRestore.CloudRestoreId;
            Check.State(restoreId != null, $"{nameof(restoreId)} != null");
            // All three values are set by PrepareRestoreStage, so this stage cannot run before
            // that stage has completed.
            Check.State(activeRestore.TargetPath.IsNotNullOrEmpty(), $"{nameof(activeRestore)}.{nameof(activeRestore.TargetPath)}.IsNotNullOrEmpty()");
            Check.State(activeRestore.VistaSoftDataUid != null, $"{nameof(activeRestore)}.{nameof(activeRestore.VistaSoftDataUid)} != null");

            return new Request
            {
                StageId = Id,
                RestoreId = restoreId,
                TargetPath = activeRestore.TargetPath,
                VistaSoftDataUid = activeRestore.VistaSoftDataUid.Value,
            };
        }

        /// <inheritdoc />
        public override RestoreStage? CreateRollbackStage(ActiveRestore activeRestore)
        {
            // Once the VistaSoft restore has disabled CanDeleteDownloads, rolling back skips the
            // cleanup so files on a disk in an unknown state are kept. CompleteOnError lets the
            // rollback continue even if the cleanup fails.
            return activeRestore.CanDeleteDownloads
                ? new CleanupDownloadedFilesStage { CompleteOnError = true }
                : null;
        }

        /// <summary>
        ///   Resets the <see cref="RestoreStageError"/> in case the stage was complete
        ///   but an error happened.
        /// </summary>
        /// <returns>
        ///   <c>true</c> in case the stage had an error and was reset;
        ///   otherwise <c>false</c>.
        /// </returns>
        public bool ResetError()
        {
            var hasError = Error != null;
            // The error can be reset only while the stage is still pending, so the stage can be
            // retried.
            Check.State(State == RestoreStageState.NotCompleted, "Stage is not pending");

            Error = null;

            return hasError;
        }
    }
}
