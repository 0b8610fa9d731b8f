/*
 * Looks up a backup file by path name, applying the same normalization as BackupFile.Id so that
 * different spellings of one path resolve to one record.
 */
using Lordatec.CloudDrive.Common;
using Lordatec.CloudDrive.Common.Documents;
using JetBrains.Annotations;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

[PublicAPI]
public static class BackupFileRepositoryExtensions
{
  public static Task<BackupFile?> GetByPathName(this IRepository<BackupFile> repository, string pathName)
  {
    return repository.GetAsync(PathName.Normalize(pathName));
  }
}
