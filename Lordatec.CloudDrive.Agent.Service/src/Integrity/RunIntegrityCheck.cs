using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using Lordatec.Framework.Common.Logging;

namespace Lordatec.CloudDrive.Agent.Service.Integrity;

/// <summary>
/// The use case to compare the integrity of the cloud uploads with the local source.
/// </summary>
public static class RunIntegrityCheck
{
    public sealed class Request : IRequest;
    
    public sealed class Handler(
        ICheckUploadIntegrity uploadIntegrityChecker,
        CurrentUploadCache currentUploadCache,
        IServiceScopeFactory scopes,
        IMonitorSourceFiles sourceFiles,
        ICheckCustomBackups customBackups,
        ILogger<Handler> logger) : IRequestHandler<Request>
    {
        /// <summary>
        /// The number of checked blob files when the results are uploaded to the cloud and
        /// the local source is enumerated again.
        /// This also means an integrity check continues to check 'CheckFilesChunkSize' objects
        /// on each <see cref="MediatR.IRequest"/>. This way the responsiveness of the agent is
        /// improved by not checking all backup entries in one big lump.
        /// </summary>
        private const int CheckFilesChunkSize = 20;
       
        /// <summary>
        /// The number of check results in the pending updates, where
        /// the issues are uploaded to the cloud.
        /// </summary>
        private const int MaxPendingUpdates = 20;
        
        public async Task Handle(Request request, CancellationToken ct)
        {
            // Both checks start before either is awaited, so they run at the same time; WhenAll
            // rethrows the first failure only after both have finished.
            Task[] parallelChecks =
            [
                CheckVistaSoftBackup(ct),
                customBackups.CheckAllBackups(ct)
            ];
            await Task.WhenAll(parallelChecks);
        }
        
        /// <summary>
        /// Checks the standard VISTA soft backup.
        /// </summary>
        private async Task CheckVistaSoftBackup(CancellationToken ct)
        {
            // One id ties all chunk checks and the final step to this run.
            var checkUid = Guid.NewGuid();
            var findings = 0;
            var updates = new Dictionary<string, (SourceFile SourceFile, UploadInfo? CloudFile)>();
            // Cache updates are batched for the whole run and always published in the finally
            // block, even on cancellation or failure.
            currentUploadCache.BeginBatchUpdate();
            try
            {
                // Local files are checked in chunks of CheckFilesChunkSize, one cloud lookup per
                // chunk, so no single lookup covers all files.
                foreach (var localFiles in sourceFiles.EnumerateAllFiles(ct).Chunk(CheckFilesChunkSize))
                {
                    var cloudFiles = await uploadIntegrityChecker.CheckFilesAsync(checkUid, 
                        new HashSet<string>(localFiles.Select(sf => sf.PathName)), ct: ct);
                    foreach (var file in localFiles)
                    {
                        ct.ThrowIfCancellationRequested();
                        
                        // check the uploaded file against the source file
                        var uploadInfo = cloudFiles[file.PathName];
                        if (uploadInfo == null) // cloud has no file
                        {
                            // A file missing from the cloud is queued only when HasLocalChange
                            // returns false; a true result is left for the normal upload path.
                            if (!HasLocalChange(file)) 
                            {
                                // Add throws on a duplicate path, so the enumeration must not list
                                // a path twice before the next flush.
                                updates.Add(file.PathName, (SourceFile: file, CloudFile: null));
                            }
                        }
                        else 
                        {
                            if (await NeedsFileUpload(file, uploadInfo))
                            {
                                updates.Add(file.PathName, (SourceFile: file, CloudFile: uploadInfo));
                            }
                        }
                    }

                    // Flushing happens only after a whole chunk, so pending updates can exceed
                    // MaxPendingUpdates by up to one chunk; for example 19 pending plus 20 new
                    // gives 39.
                    if (updates.Count >= MaxPendingUpdates)
                    {
                        findings += await UpdateAgain();
                    }
                }
            
                ct.ThrowIfCancellationRequested();
                
                // upload remaining updates to the cloud and retrieve missing files
                findings += await UpdateAgain();
                
                bool isComplete;
                // Loops until finalization reports completion; each round can return entries
                // missed by the earlier check, which are queued and counted as findings for the
                // next round.
                do
                {
                    ct.ThrowIfCancellationRequested();
                    
                    var (missingFiles, completed) = await uploadIntegrityChecker.TryFinalizeCheckAsync(
                        checkUid, findings, ct);
                    isComplete = completed;
                    
                    // get and upload metadata of files that were not tracked
                    if (missingFiles.Count > 0)
                    {
                        // put the files missing from the local tracking DB into the upload queue.
                        findings += await scopes.SendAsync(new UpdateBackupFilesRequest(missingFiles), ct);
                    }
                } while (!isComplete);
            }
            finally
            {
                await scopes.PublishAsync(currentUploadCache.EndBatchUpdate(), CancellationToken.None);
            }

            return;
            
            // Sends pending updates and starts a new dictionary, returning how many count as
            // findings.
            async Task<int> UpdateAgain()
            {
                if (updates.IsEmpty())
                {
                    return 0;
                }
                
                // Files whose path ends with Encryption.key are uploaded but not counted as
                // findings, so a changed key file alone does not raise the count.
                var count = updates.Values.Count(update => !update.SourceFile.PathName.EndsWith("Encryption.key"));
                await scopes.SendAsync(new UpdateBackupFilesRequest(updates), ct);
                
                // A new dictionary is created instead of clearing the old one, because the request
                // still refers to the old one.
                updates = new Dictionary<string, (SourceFile SourceFile, UploadInfo? CloudFile)>();
                return count;
            }

            // prefilter to get rid of files that seem to have had changes
            bool HasLocalChange(SourceFile file)
            {
                try
                {
                    // The third value of SafeGetInfo decides the result; the other two are not
                    // used here.
                    var (_, _, valid) = file.SafeGetInfo();

                    return valid;
                }
                catch (IOException)
                {
                    // An unreadable file counts as unchanged, so it is queued for upload when the
                    // cloud has no copy.
                    logger.WarnFormat("Could not get info for file '{0}'", file.PathName);
                    // can't open the file. We are optimistic, since the file might be open somewhere else.
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Checks if the uploadInfo is not consistent with sourceFile.
        /// </summary>
        private async Task<bool> NeedsFileUpload(SourceFile sourceFile, UploadInfo uploadInfo)
        {
            try
            {
                // A file that cannot be opened falls through to return true, so it is queued for
                // upload.
                if (sourceFile.TryOpenReadWithHash(out var stream, out var hash))
                {
                    await using (stream)
                    {
                        // check if the file was modified in an unusual way between
                        // the upload and the file check.
                        if (uploadInfo.SourceFileHash != hash || uploadInfo.PayloadSize != stream.Length)
                        {
                            // The key file is expected to differ, so no manipulation warning is
                            // logged for it; this test uses Contains while the findings count uses
                            // EndsWith.
                            if(!sourceFile.PathName.Contains("Encryption.key")) 
                                logger.WarnFormat("File '{0}' has been manipulated.", sourceFile.PathName);
                            return true;
                        }
                    }
                    return false;
                }

                logger.DebugFormat("Could not open file '{0}'.", sourceFile);
                return true;   // optimistic: most likely the file has been changed by the backup strategy.
            }
            catch (IOException e)
            {
                logger.WarnFormat("Could not open file '{0}' due to '{1}'", sourceFile, e.Message);
                // can't open the file. We are optimistic, since the file might be open somewhere else.
                return true;
            }
            catch (CryptographicException e)
            {
                logger.WarnFormat("Could not open file '{0}' due to '{1}'", sourceFile, e.Message);
                // can't open the file. We are optimistic, since the file might be open somewhere else.
                return true;
            }
        }
    }
        
    /// <summary>
    /// Cloud side integrity check operations.
    /// </summary>
    public interface ICheckUploadIntegrity
    {
        /// <summary>
        /// Checks the existence and properties of the specified
        /// upload files iin the agent database.
        /// </summary>
        Task<Dictionary<string, UploadInfo?>> CheckFilesAsync(Guid checkUid, IReadOnlySet<string> pathNames, 
            CancellationToken ct);
        
        /// <summary>
        /// Finalizes the current integrity check and cleans up potentially missed entries from the previous
        /// integrity check.
        /// </summary>
        /// <returns>
        /// Contains potential missed entries from the previous check.
        /// Returns true for the 2nd tuple entry if the check is complete.  
        /// </returns>
        Task<(Dictionary<string, UploadInfo?> files, bool isComplete)> TryFinalizeCheckAsync(Guid checkUid, 
            int findings, CancellationToken ct);
    }
    
    /// <summary>
    /// Use case for explicit integrity check operations (like verifying Vista Soft backup)
    /// </summary>
    public interface ICheckCustomBackups
    {
        /// <summary>
        /// Checks all backups that need a specific use case to verify their integrity.
        /// </summary>
        Task CheckAllBackups(CancellationToken ct);
    }
}
