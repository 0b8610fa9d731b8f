/*
 * Turns a stream of FileTransferState snapshots into display values. UpdateFromState copies file
 * counts and the current file at once. At most once per second it then measures the bytes moved
 * since the previous sample, smooths the rate through a low-pass filter, and derives the speed and
 * remaining-time texts before NotifyChanges. Sample time, previous remaining size and last raw
 * speed carry over between calls, so snapshots must arrive in time order; the first sample only
 * sets the baseline.
 */
#region

using System;
using System.IO;
using Lordatec.Framework;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation;

#endregion

namespace Lordatec.CloudDrive.Agent.Service.FileTransfer;

public sealed class FileTransferModel : DataModel
{
   /// <summary>
   /// With alpha 0.1 each new speed counts for a tenth, so the display reacts slowly to jitter.
   /// </summary>
   private readonly LowPassFilter _lowPassFilter = new(0.1);

   private long _totalFileCount;
   private long _lastRemainingDataSize;
   private double _lastSpeed;

   private DateTime _lastUpdate = DateTime.MinValue;

   public ByteSizeDisplay RemainingDataSize { get; private set; } = 0L;

   public int RemainingFileCount { get; private set; }

   public string RemainingTime { get; private set; } = GetRemainingTimeText(0);

   public string TransferSpeed { get; private set; } = GetTransferSpeedText(0);

   public FileTransferDetails CurrentTransfer { get; } = new();

   public bool TransferIsRunning => _totalFileCount > 0;

   public void UpdateFromState(FileTransferState curTransfer)
   {
      UpdateTransferInformation(curTransfer);

      NotifyChanges();
   }

   private void UpdateTransferInformation(FileTransferState curTransfer)
   {
      RemainingFileCount = curTransfer.RemainingFileCount;
      RemainingDataSize = curTransfer.RemainingDataSize;

      if (curTransfer.RemainingFileCount == 0)
      {
         TransferSpeed = GetTransferSpeedText(0);
         RemainingTime = GetRemainingTimeText(0);
         _totalFileCount = 0;
         return;
      }

      // Update total number of files to transfer
      if (curTransfer.TotalFileCount > 0)
      {
         // A reported total wins; otherwise the first remaining count seen stands as the batch
         // total.
         _totalFileCount = curTransfer.TotalFileCount;
      }
      else if (_totalFileCount == 0)
      {
         _totalFileCount = curTransfer.RemainingFileCount;
      }

      //Update current transfer
      if (curTransfer.CurrentPathName != null)
      {
         CurrentTransfer.FileSize = curTransfer.CurrentFileSize;
         CurrentTransfer.Filename = Path.GetFileName(curTransfer.CurrentPathName);

         if (_totalFileCount > 0)
         {
            // Fraction of files done: 10 total with 4 remaining gives 0.1 × 6 = 0.6. Bytes are not
            // counted.
            CurrentTransfer.Progress = (1.0 / _totalFileCount) * (_totalFileCount - curTransfer.RemainingFileCount);
         }
      }

      // Not enough time has elapsed.
      DateTime utcNow = SystemTime.UtcNow();
      // Snapshots within a second of the last sample only update counts. DateTime.MinValue marks
      // that no sample has been taken yet.
      if ((utcNow - _lastUpdate).TotalSeconds < 1 && _lastUpdate != DateTime.MinValue)
      {
         return;
      }

      // speed
      if (_lastUpdate != DateTime.MinValue)
      {
         // Prefers the reported transferred bytes; otherwise it uses the drop in remaining size
         // since the last sample.
         long bytesDone = curTransfer.BytesTransferred > 0
                             ? curTransfer.BytesTransferred
                             : _lastRemainingDataSize - curTransfer.RemainingDataSize;
         double speed = bytesDone / (utcNow - _lastUpdate).TotalSeconds;
         if (speed <= 0)
         {
            // no change, cancel for a while
            // 10 seconds is minimum, 30 seconds is maximum
            TimeSpan transferStart = TimeSpan.FromSeconds(
               _lastSpeed > 0 ? 2 * curTransfer.CurrentFileSize / _lastSpeed : 0);
            // The stall grace period is twice the time the current file took at the last speed,
            // clamped to 10–30 s. A 20 MiB file at 1 MiB/s gives 40 s, which is cut to 30.
            transferStart = transferStart < TimeSpan.FromSeconds(10)
                               ? TimeSpan.FromSeconds(10)
                               : transferStart > TimeSpan.FromSeconds(30)
                                  ? TimeSpan.FromSeconds(30)
                                  : transferStart;

            if ((utcNow - _lastUpdate) > transferStart)
            {
               TransferSpeed = null;
               RemainingTime = null;
            }

            // Returning before _lastUpdate is set keeps the grace period measured from the last
            // positive sample. Once the period has passed, both texts are null.
            return;
         }

         _lastSpeed = speed;
         // The filter starts from zero, so a steady 1000 B/s shows as 100, then 190, then 271,
         // climbing toward the real rate.
         speed = _lowPassFilter.Filter(speed);

         // Update speed
         TransferSpeed = GetTransferSpeedText(speed);

         // remaining time
         double totalTimeSec = curTransfer.RemainingDataSize / speed;
         // Seconds left at the filtered rate.
         RemainingTime = GetRemainingTimeText(totalTimeSec);
      }

      _lastUpdate = utcNow;
      _lastRemainingDataSize = curTransfer.RemainingDataSize;
   }

   /// <summary>
   /// Converts seconds to a rounded text. 100 s is 1.67 minutes, shown as "2 minutes"; 5400 s is 90
   /// minutes, rounded to "2 hours"; anything under a minute gives "&lt;1 minute".
   /// </summary>
   private static string GetRemainingTimeText(double remainingTime)
   {
      string unit = MarkForNls.Nls["minutes"];

      remainingTime /= 60;
      if (remainingTime <= 0)
      {
         return "0 " + Tr<FileTransferModel>.Nls[unit];
      }

      if (remainingTime < 1)
      {
         return "<1 " + Tr<FileTransferModel>.Nls["minute"];
      }

      // Values that round to 1 take the singular, e.g. 80 s is 1.33 minutes, shown as "1 minute".
      if (Math.Round(remainingTime) < 2)
      {
         unit = MarkForNls.Nls["minute"] ?? "";
      }

      if (remainingTime >= 60)
      {
         remainingTime = Math.Round(remainingTime / 60);
         unit = remainingTime > 1 ? MarkForNls.Nls["hours"] : MarkForNls.Nls["hour"];

         // Only a count of hours goes on to days.
         if (remainingTime >= 24)
         {
            remainingTime = Math.Round(remainingTime / 24);
            unit = remainingTime > 1 ? MarkForNls.Nls["days"] : MarkForNls.Nls["day"];
         }
      }

      return $"{remainingTime:F0} {Tr<FileTransferModel>.Nls[unit]}";
   }

   /// <summary>
   /// Divides by 1024 up to three times and picks the matching label: 3,145,728 becomes 3072, then
   /// "3.0" with the MBit/s label.
   /// </summary>
   private static string GetTransferSpeedText(double value)
   {
      string speedUnit = MarkForNls.Nls["KBit/s"];

      value /= 1024;
      if (value >= 1024)
      {
         value /= 1024;
         speedUnit = MarkForNls.Nls["MBit/s"];
      }

      if (value >= 1024)
      {
         value /= 1024;
         speedUnit = MarkForNls.Nls["GBit/s"];
      }

      return $"{value:F1} {Tr<FileTransferModel>.Nls[speedUnit]}";
   }

   private sealed class LowPassFilter
   {
      private readonly double _alpha;
      private double _previousOutput;

      public LowPassFilter(double alpha)
      {
         _alpha = alpha;
      }

      public double Filter(double input)
      {
         // Exponential moving average: 0.1 × input + 0.9 × previous output.
         double output = (_alpha * input) + ((1 - _alpha) * _previousOutput);
         _previousOutput = output;

         return output;
      }
   }
}
