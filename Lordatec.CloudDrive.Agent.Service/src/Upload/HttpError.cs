/*
 * Upload error for a failed cloud call, keeping the HTTP status code and the file. Client errors
 * (4xx) are made permanent at construction; other statuses and a missing status keep the temporary
 * retry schedule.
 */
using System.Net;
using System.Net.Http;
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public sealed class HttpError : UploadError
{
   private readonly HttpStatusCode? _statusCode;
   private readonly string _file;

   public HttpStatusCode? StatusCode
   {
      get => _statusCode;
      [UsedImplicitly]
      init => _statusCode = value;
   }

   public string File
   {
      get => _file;
      [UsedImplicitly]
      init => _file = value;
   }

   public HttpError(HttpRequestException httpException, string file)
      : this(httpException.StatusCode, file)
   {
   }

   public HttpError(HttpStatusCode? statusCode, string file)
   {
      // Example: 404 lies in 400–499 and becomes permanent, while 503 or a null status stays
      // temporary.
      if (statusCode is not null && (int)statusCode >= 400 && (int)statusCode < 500)
      {
         MakePermanent();
      }

      File = file;
      StatusCode = statusCode;
   }

   public HttpError()
   {
   }

   public override string GroupName => Nls["Cloud has responded with error"];

   public override string GetMessage()
   {
      // File must be set before a message is built, so instances from the parameterless
      // constructor need File assigned.
      Check.State(File != null);

      return StatusCode is null
         ? Nls["Error during communication with cloud, probably internet connection failing (file: '{0}')", File]
         : Nls["Cloud has responded with error: {0} (file: '{1}')", StatusCode, File];
   }
}
