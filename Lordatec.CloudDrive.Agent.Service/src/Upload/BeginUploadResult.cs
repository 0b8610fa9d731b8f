/*
 * Outcome of beginning an upload: success with its upload info, or quota reached with the quota
 * and used bytes.
 */
namespace Lordatec.CloudDrive.Agent.Service.Upload;

public abstract record BeginUploadResult;

public sealed record BeginUploadSuccess(UploadInfo Upload) : BeginUploadResult;

public sealed record BeginUploadQuotaReached : BeginUploadResult
{
   public long QuotaSizeBytes { get; init; }

   public long BytesUsed { get; init; }
}
