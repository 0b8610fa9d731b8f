/*
 * Picks the next backup file to upload: the first file that is not uploaded and whose block time
 * has passed. If no file qualifies, it returns the earliest error block time among pending files
 * with errors as a time to wait for, or no more files when there is none.
 */
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.Framework;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
///    Represents the task to get the next file to be uploaded.
/// </summary>
[UsedImplicitly]
public sealed class GetNextFileHandler : IRequestHandler<GetNextFileRequest, GetNextFileResponse>
{
   private IRepository<BackupFile> _backupFiles;

   public GetNextFileHandler(IRepository<BackupFile> backupFiles)
   {
      _backupFiles = backupFiles;
   }

   public async Task<GetNextFileResponse> Handle(GetNextFileRequest request, CancellationToken cancellationToken)
   {
      var now = SystemTime.Now();
      BackupFile? fileToUpload = await _backupFiles
         .Find(bf => bf.BlockedUntil <= now && !bf.IsUploaded)
         .FirstOrDefaultAsync(cancellationToken);

      if (fileToUpload is not null)
      {
         return GetNextFileResponse.File(fileToUpload);
      }

      // A null minimum is taken to mean there is nothing left to wait for, which yields the
      // no-more-files response.
      DateTime? errorBlockedUntil = await _backupFiles
         .Find(bf => !bf.IsUploaded && bf.Error != null)
         .Select(bf => bf.Error?.BlockedUntil)
         .MinAsync(cancellationToken: cancellationToken);

      return errorBlockedUntil is null ? GetNextFileResponse.NoMoreFiles() : GetNextFileResponse.WaitUntil(errorBlockedUntil.Value);
   }
}
