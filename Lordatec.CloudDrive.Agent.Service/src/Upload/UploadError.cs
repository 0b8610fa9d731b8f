/*
 * Base for upload errors with a retry schedule: each error counts failures and blocks its file
 * until a given time. CombineWith merges a new error with the file's previous one, raising the
 * count and lengthening the block, or making the error permanent once the threshold is reached;
 * MakePermanent sets a one-hour block.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public abstract class UploadError : BackupErrorBase
{
   private const double PermanentBlockIntervalSec = 3600;

   private static readonly double[] TemporaryBlockIntervalSec =
   {
      1,
      5,
      15,
      60
   };

   public static int PermanentErrorThreshold { internal get; set; } = 5;

   public int FailureCount { get; set; } = 1;

   /// <summary>
   /// New errors default to a one-second block from the time they are created.
   /// </summary>
   public DateTime BlockedUntil { get; set; } = SystemTime.Now().AddSeconds(TemporaryBlockIntervalSec[0]);

   public bool IsPermanent => FailureCount >= PermanentErrorThreshold;

   public UploadError CombineWith(UploadError previous)
   {
      if (previous is null)
      {
         return this;
      }

      var sameTypeAsPreviousError = GetType() == previous.GetType();
      if (!sameTypeAsPreviousError)
      {
         return this;
      }

      // The earlier occurrence time is carried over only when the message text matches.
      bool sameAsPreviousError = GetMessage() == previous.GetMessage();
      if (sameAsPreviousError)
      {
         OccurredAt = previous.OccurredAt;
      }

      if (IsPermanent)
      {
         return this;
      }

      // Example with threshold 5: previous counts of 1, 2 and 3 give blocks of 5, 15 and 60
      // seconds, and a previous count of 4 makes the error permanent.
      if (previous.FailureCount >= PermanentErrorThreshold - 1)
      {
         MakePermanent();
      }
      else
      {
         FailureCount = previous.FailureCount + 1;
         BlockTemporary();
      }

      return this;
   }

   protected virtual void BlockTemporary()
   {
      Check.State(!IsPermanent);

      BlockedUntil = SystemTime.Now().AddSeconds(Math.Min(TemporaryBlockIntervalSec[FailureCount - 1],
         PermanentBlockIntervalSec));
   }

   protected void MakePermanent()
   {
      FailureCount = PermanentErrorThreshold;
      DateTime now = SystemTime.Now();
      OccurredAt = now;
      BlockedUntil = now.AddSeconds(PermanentBlockIntervalSec);
   }
}
