/*
 * Holds the hour and minute as nullable ints, limited by the attributes to 0–23 and 0–59.
 * GetScheduledTime requires both values to be set and in range, otherwise Check.State fails; for
 * example, 7 and 30 yield 07:30.
 */
namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public sealed class EditScheduledTimeModel : EditModel, ConfigureBackupModel.IPage
{
   private int? _hour;

   private int? _minute;


   public EditScheduledTimeModel(TimeOnly initialTime)
   {
      // Only the hour and minute are kept, so any seconds in the initial time are dropped.
      _hour = initialTime.Hour;
      _minute = initialTime.Minute;

      StartChangeTracking();
   }


   [IsBetween(0, 23, true)]
   public int? Hour
   {
      get => _hour;
      set
      {
         _hour = value;
         NotifyChanges();
      }
   }


   [IsBetween(0, 59, true)]
   public int? Minute
   {
      get => _minute;
      set
      {
         _minute = value;
         NotifyChanges();
      }
   }


   public TimeOnly GetScheduledTime()
   {
      Check.State(_hour is >= 0 and <= 23, "Hour is >= 0 and <= 23");
      Check.State(_minute is >= 0 and <= 59, "Minute is >= 0 and <= 59");

      return new TimeOnly(_hour!.Value, _minute!.Value);
   }
}
