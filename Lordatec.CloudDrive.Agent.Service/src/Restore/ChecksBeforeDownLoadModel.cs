/*
 * Holds two confirmation checks for a restore, and IsConfirmed is true only when both are set.
 */
using Lordatec.Framework.Presentation;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

public class ChecksBeforeDownloadModel : EditModel
{
   public bool IsVistaSoftUnavailableChecked
   {
      get;
      set
      {
         field = value;
         NotifyChanges();
      }
   }

   public bool IsDataUploadUnavailableChecked
   {
      get;
      set
      {
         field = value;
         // This box raises a change for IsConfirmed so that views bound to it recompute it when
         // the box is toggled.
         OnPropertyChanged(nameof(IsConfirmed));
      }
   }

   [IgnoreChanges]
   public bool IsConfirmed => IsVistaSoftUnavailableChecked && IsDataUploadUnavailableChecked;
}
