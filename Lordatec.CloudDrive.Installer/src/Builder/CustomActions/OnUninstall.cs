using System.IO;
using Lordatec.Installer.Builder;
using WixToolset.Dtf.WindowsInstaller;
using static Lordatec.CloudDrive.Installer.Builder.Constants;

namespace Lordatec.CloudDrive.Installer.Builder.CustomActions
{
   /// <summary>
   /// Custom actions of the MSI package's removal; deferred, so they read their properties from CustomActionData.
   /// </summary>
   public static class OnUninstall
   {
      /// <summary>
      /// Deletes the agent's data folder (DATADIR) and what is left in its install folder (INSTALLDIR), so a new
      /// install finds the install folder empty. A major upgrade removes the old version too: then both stay.
      /// </summary>
      [CustomAction]
      public static ActionResult DeleteFoldersOnUninstall(Session session)
      {
         var data = session.CustomActionData;
         if (!string.IsNullOrEmpty(data[EngineConstants.UpgradingProductCode]))
         {
            session.Log("Removed by an upgrade: folders kept.");
            return ActionResult.Success;
         }

         foreach (var folder in new[] { data[DirectoryIds.DataDir], data[DirectoryIds.InstallDir] })
         {
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
               Directory.Delete(folder, true);
               session.Log($"Deleted {folder}.");
            }
         }

         return ActionResult.Success;
      }
   }
}
