using MediatR;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Options;
using Lordatec.CloudDrive.Agent.Service.Integrity;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.Framework;
using System.IO;
using System.Linq;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor;

/// <summary>
/// Handles notification from restore provider that a file has been downloaded.
/// </summary>
public static class CompleteFileDownload
{
    public sealed class Request : IRequest<Response>
    {
        /// <summary>
        /// When set, tells the agent the current download file has been written to disk.
        /// </summary>
        public required string? FileId { get; init; }
        
        /// <summary>
        /// The location where to store the file to restore
        /// </summary>
        public required string TargetPath { get; init; }
    }
    
    public sealed class Response
    {
        private Response(FileDownload? nextFile)
        {
            NextFile = nextFile;
        }
        
        /// <summary>
        /// Contains the next file for the restore process to make available for download
        /// or null when no files are left for restore.
        /// </summary>
        public FileDownload? NextFile { get; }

        [MemberNotNullWhen(returnValue: false, member: nameof(NextFile))]
        public bool HasNoMoreFiles => NextFile == null;
        
        public static Response File(FileDownload file) => new Response(file);
        
        public static Response NoMoreFiles() => new Response(null);
    }
    
    public sealed class Handler(
        IRepository<FileDownload> downloads,
        IRepository<ActiveRestore> restores,
        IOpenRestoreFile openRestoreFile,
        IPublisher publisher) : IRequestHandler<Request, Response>
    {
        public async Task<Response> Handle(Request request, CancellationToken ct)
        {
            // A null FileId means nothing was finished yet (for example the first call), so only
            // the next file is handed out; a non-null id must name a stored download.
            var downloadedFile = request.FileId is null
                ? null
                : await downloads.GetAsync(request.FileId);
            Check.State(request.FileId is null || downloadedFile != null, "downloadedFile != null");
            if (downloadedFile != null)
            {
                // Marked as downloaded before the next file is picked, otherwise the query for
                // undownloaded files would return this same file again.
                downloadedFile.IsDownloaded = true;
                await downloads.UpsertAsync(downloadedFile);
                var restore = await restores.GetAsync("1"); 
                
                Check.State(restore != null, "activeRestore != null");
                var downloadStage = restore.GetActiveStage() as DownloadFilesStage;
                Check.State(downloadStage != null, "current downloadStage != null");
                // When the stage had an error, the cleared state is saved and a status
                // notification is sent instead of the download progress notification.
                if (downloadStage.ResetError())
                {
                    await restores.UpsertAsync(restore);
                    await publisher.Publish(new RestoreStatusChangedNotification
                        { Status = RestoreStatus.From(restore), HadErrors = true }, ct);

                    // The verification flag is dropped here, so no download stats refresh is
                    // requested on this path.
                    return (await GetNextDownload(request.TargetPath, ct)).Item1;
                }
            }

            var (response, verificationFailed) = await GetNextDownload(request.TargetPath, ct);
            await publisher.Publish(new DownloadStateChangedNotification
            {
                CurrentFile = response.NextFile?.PathName, 
                CurrentSize = response.NextFile?.PayloadSize,
                CompletedSize = downloadedFile?.PayloadSize,
                RefreshDownloadStats = verificationFailed
            }, ct);
            return response;
        }

        /// <summary> 
        /// Gets the next file to download. If there are no more files to download, 
        /// it triggers a verification process.
        /// </summary>
        private async Task<(Response, bool)> GetNextDownload(string targetPath, CancellationToken ct)
        {
            // Verification runs only once nothing is left to download; a second lookup picks up
            // any file that verification reset.
            var file = await GetNextFileDownload(ct);
            var verificationFailed = false;
            if (file == null)
            {
                verificationFailed = await VerifyDownloadedFiles(targetPath, ct);
                file = await GetNextFileDownload(ct);
            }

            // NoMoreFiles is returned only when every file is downloaded and passed verification.
            return (file != null ? Response.File(file) : Response.NoMoreFiles(), verificationFailed);
        }

        private async Task<FileDownload?> GetNextFileDownload(CancellationToken ct)
        {
            var file = await downloads.Find(df => !df.IsDownloaded)
                .FirstOrDefaultAsync(ct);
            return file;
        }

        /// <summary>
        /// Verifies size and hash of all downloaded files. If a file is missing or corrupt,
        /// it is marked for re-download so the restore loop does not terminate (false positive).
        /// </summary>
        private async Task<bool> VerifyDownloadedFiles(string targetPath, CancellationToken ct)
        {
            var verificationFailed = false;
            
            // Every download record is checked, including ones already verified, so each pass over
            // an empty queue rereads all restored files from disk.
            await foreach (var file in downloads.Find(null).Where(VerifyFile)
                               .WithCancellation(ct))
            {
                // mark the file for re-download
                verificationFailed = true;
                file.IsDownloaded = false;
                await downloads.UpsertAsync(file);
            }

            return verificationFailed;
            
            bool VerifyFile(FileDownload file)
            {
                // Returns true for a file that fails the size or hash check, so the Where keeps
                // only the files that need downloading again.
                return !openRestoreFile.VerifyFile(Path.Combine(targetPath, file.PathName), file.PayloadSize,
                    file.SourceFileHash);
            }
        }
    }
}
