namespace Lordatec.CloudDrive.Agent.Service.Upload;

/// <summary>
///    Represents the next file that's about to be uploaded.
/// </summary>
public sealed class GetNextFileResponse
{
   /// <summary>
   /// A file, a wait time, or neither; both set together never occurs.
   /// </summary>
   private GetNextFileResponse(string? nextPathName, DateTime? blockedUntil)
   {
      NextPathName = nextPathName;
      BlockedUntil = blockedUntil;
   }

   /// <summary>
   ///    Relative path name of the next file.
   /// </summary>
   public string? NextPathName { get; }

   /// <summary>
   /// Set when every pending file is blocked; the uploader waits until this time.
   /// </summary>
   public DateTime? BlockedUntil { get; }

   /// <summary>
   ///    Is <c>true</c>, if there are no more files to upload.
   /// </summary>
   public bool HasNoMoreFiles => NextPathName is null && BlockedUntil is null;

   public static GetNextFileResponse File(BackupFile file) => File(file.PathName);

   public static GetNextFileResponse File(string pathName) => new(pathName, null);

   public static GetNextFileResponse WaitUntil(DateTime blockedUntil) => new(null, blockedUntil);

   public static GetNextFileResponse NoMoreFiles() => new(null, null);
}
