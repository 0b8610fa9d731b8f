/*
 * Runs a long-lived upload loop as a MediatR request handler. Each pass waits for the pause gate
 * and asks a scoped request for the next file. It then either waits for new uploads or for a block
 * time to pass, or uploads that file. An upload opens the source file with its hash and begins a
 * server upload with 4 MiB chunks. It then encrypts and sends missing chunks until the server
 * reports the file uploaded, and records completion. A file that opens but is not readable is
 * deleted remotely, and caught I/O, HTTP and cryptographic failures are stored as upload errors
 * without ending the loop.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using MediatR;
using static Lordatec.CloudDrive.Agent.Service.Upload.UploadHelpers;
using static Lordatec.CloudDrive.Common.PathName;
using static Lordatec.CloudDrive.Common.UnitOfWork.ServiceScopeFactoryExtensions;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public static class RunUploadLoop {
   /// <summary>
   /// Carries no data; sending it starts the loop, which returns only once the token is cancelled.
   /// </summary>
   public sealed class Request : IRequest;

   public sealed class Handler(
      IServiceScopeFactory scopes,
      IAccessSourceFile sourceFiles,
      IUploadFile fileUploader,
      Encryptor encryptor,
      KeyHolder keyHolder,
      CurrentUploadCache currentUploadCache,
      NewUploadsNotifier newUploadsNotifier,
      UploadLoopPause uploadLoopPause
      ) : IRequestHandler<Request> {
      private readonly IAccessSourceFile _sourceFiles = sourceFiles;
      private readonly IUploadFile _fileUploader = fileUploader;
      private readonly Encryptor _encryptor = encryptor;
      private readonly KeyHolder _keyHolder = keyHolder;
      private readonly CurrentUploadCache _currentUploadCache = currentUploadCache;
      private readonly NewUploadsNotifier _newUploadsNotifier = newUploadsNotifier;
      private readonly IServiceScopeFactory _scopes = scopes;
      private readonly UploadLoopPause _uploadLoopPause = uploadLoopPause;

      /// <summary>
      /// Every pass starts over at the pause gate and re-queries the next file, so waits and
      /// uploads never run back to back without that check.
      /// </summary>
      public async Task Handle(Request request, CancellationToken ct) {
         while (!ct.IsCancellationRequested) {
            await _uploadLoopPause.WaitUntilFree(ct);
            GetNextFileResponse response = await _scopes.SendAsync(new GetNextFileRequest(), ct);
            if (response.HasNoMoreFiles) {
               await _newUploadsNotifier.WaitForNewUploads(ct);
               continue;
            }
            if (response.BlockedUntil.HasValue) {
               // If BlockedUntil is 10:00:30 and now is 10:00:00, the wait is 30 seconds; a time
               // already past gives zero or negative ticks, and the loop re-queries at once.
               TimeSpan timeToWait = response.BlockedUntil.Value - SystemTime.Now();
               if (timeToWait.Ticks > 0) {
                  // A separate source lets the loser of the two waits be cancelled after the first
                  // one finishes, while the registration makes outer cancellation end both waits
                  // too.
                  using var combinedCts = new CancellationTokenSource();
                  await using var _ = ct.Register(combinedCts.Cancel);
                  await Task.WhenAny(TaskHelper.Delay(timeToWait, combinedCts.Token), _newUploadsNotifier.WaitForNewUploads(combinedCts.Token));
                  await combinedCts.CancelAsync();
               }
               continue;
            }
            string? nextPathName = response.NextPathName;
            // When the response is neither empty nor blocked, a path must be present.
            Check.State(!string.IsNullOrEmpty(nextPathName));
            await UploadFile(nextPathName, ct);
         }
      }

      private async Task UploadFile(string nextPathName, CancellationToken ct) {
         // The normalized id is used for encryption, error records and completion, while the raw
         // path is used for file access and server calls.
         string nextFileId = Normalize(nextPathName);
         SourceFile? sourceFile = await _sourceFiles.GetFileAsync(nextPathName);
         // A file that is gone is recorded as an I/O error wrapping FileNotFoundException and is
         // not deleted remotely.
         if (sourceFile == null) {
            await HandleUploadError(
               nextFileId,
               new FileIoError(new FileNotFoundException($"File not found: '{nextPathName}'"), nextPathName),
               ct
               );
            return;
         }
         try {
            // When the open fails, stream may be null, so the started event reports a length of 0.
            bool fileOk = sourceFile.TryOpenReadWithHash(out Stream? stream, out string? hash);
            long totalBytesRead = 0;
            await using var _ = stream;
            await _scopes.PublishAsync(_currentUploadCache.OnUploadStarted(nextPathName, stream?.Length ?? 0), ct);
            UploadInfo? uploadInfo = null;
            if (fileOk) {
               Check.State(stream != null, $"We should not open deleted file '{sourceFile.FullPath}'!");
               BeginUploadResult result = await _fileUploader.BeginUploadAsync(
                  nextPathName,
                  stream.Length,
                  4 * 1024 * 1024,
                  hash,
                  _keyHolder.GetPublicSenderKey(),
                  ct
                  );
               if (result is BeginUploadQuotaReached quotaReachedResult) {
                  await HandleUploadError(
                     nextFileId,
                     new InsufficientQuotaError(sourceFile.FullPath, stream.Length, quotaReachedResult.QuotaSizeBytes, quotaReachedResult.BytesUsed),
                     ct
                     );
                  return;
               }
               if (result is not BeginUploadSuccess beginUploadResult) {
                  throw new InvalidOperationException("Unknown response of type " + result.GetType().FullName);
               }
               uploadInfo = beginUploadResult.Upload;
               // Each pass picks the lowest chunk index the server lacks, so ChunkCount 3 with
               // Chunks {0, 2} sends chunk 1. Replacing uploadInfo with the server reply lets a
               // resumed upload skip chunks that are already stored.
               while (!uploadInfo.IsUploaded && !ct.IsCancellationRequested) {
                  int chunkIndex = Enumerable.Range(0, uploadInfo.ChunkCount).First(i => !uploadInfo.Chunks.Contains(i));
                  (Cryptogram chunkContent, string signature) = await _encryptor.EncryptAsync(stream, nextFileId, chunkIndex, 4 * 1024 * 1024, ct);
                  UploadInfo? chunkUploadInfo = await _fileUploader.UploadChunkAsync(uploadInfo.UploadId, chunkIndex, signature, chunkContent, ct);
                  if (chunkUploadInfo == null) {
                     await HandleUploadError(
                        nextFileId,
                        new UnknownUploadError(sourceFile.FullPath),
                        ct
                        );
                     return;
                  }
                  Check.State(uploadInfo.UploadId == chunkUploadInfo.UploadId);
                  uploadInfo = chunkUploadInfo;
                  // Counts encrypted cryptogram sizes, not plaintext bytes.
                  totalBytesRead += chunkContent.TotalSize;
               }
               // The server's view of the finished upload must match the local hash and length.
               Check.State(uploadInfo.SourceFileHash == hash);
               Check.State(uploadInfo.PayloadSize == stream.Length);
            }
            else {
               // An unreadable file is removed on the server rather than uploaded.
               await _fileUploader.DeleteAsync(nextPathName, ct);
            }
            // uploadInfo stays null on the delete path.
            await _scopes.SendAsync(new CompleteUploadRequest(nextFileId, uploadInfo, totalBytesRead), ct);
         }
         catch (OperationCanceledException) {
            // Published with CancellationToken.None so the cancelled token cannot abort this
            // notification; the rethrow then ends Handle.
            await _scopes.PublishAsync(_currentUploadCache.OnUploadCancelled(), CancellationToken.None);
            throw;
         }
         catch (HttpRequestException e) {
            await HandleUploadError(
               nextFileId,
               new HttpError(e, sourceFile.FullPath),
               ct
               );
         }
         catch (System.Net.Http.HttpIOException) {
            // HttpIOException carries no status code, so a null status is recorded.
            await HandleUploadError(
               nextFileId,
               new HttpError((System.Net.HttpStatusCode?)null, sourceFile.FullPath),
               ct
               );
         }
         catch (IOException e) {
            await HandleUploadError(
               nextFileId,
               new FileIoError(e, sourceFile.FullPath),
               ct
               );
         }
         catch (CryptographicException e) {
            await HandleUploadError(
               nextFileId,
               new CryptographicError(e, sourceFile.FullPath),
               ct
               );
         }
      }

      /// <summary>
      /// Errors are recorded through a scoped request; the caller then returns and the loop moves
      /// on.
      /// </summary>
      private Task HandleUploadError(string nextFileId, UploadError error, CancellationToken ct) {
         return _scopes.SendAsync(new AddUploadErrorRequest(nextFileId, error), ct);
      }
   }
}
