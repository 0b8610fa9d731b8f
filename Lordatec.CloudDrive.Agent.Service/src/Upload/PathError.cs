/*
 * Upload error for a path that does not exist; the path-taking constructor makes it permanent
 * before storing the path, and the message names that path.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class PathError : UploadError
{
   private string _path;

   public string Path
   {
      get => _path;
      [UsedImplicitly]
      set => _path = value;
   }

   public PathError(string path)
   {
      MakePermanent();
      Path = path;
   }

   public PathError()
   {
   }

   public override string GroupName => Nls["Path not found"];

   public override string GetMessage()
   {
      return Nls["Path '{0}' does not exist.", Path];
   }
}
