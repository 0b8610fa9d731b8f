/*
 * Finishes cloud data deletion after the return to "/deletion-confirmed". OnStart sends a
 * DeleteAllDataRequest built from the host parameters, shows a completion hint, then restarts the
 * UI. ShowDialogs and RestartUi come from DeletionConfirmedScreenView and must be set before
 * OnStart runs.
 */
#region

using System;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework;

#endregion

namespace Lordatec.CloudDrive.Agent.Service.Home;

public sealed class DeletionConfirmedScreen : Screen
{
   public DeletionConfirmedScreen(Lordatec.CloudDrive.Common.UnitOfWork.ISendRequest sender)
      : base(sender)
   {
   }

   /// <summary>
   /// Starts true, so the busy indicator shows from the first render until the request returns.
   /// </summary>
   public bool IsDeleting { get; private set; } = true;

   public Action RestartUi { private get; set; }

   public Framework.Presentation.Dialogs.IShowDialogs ShowDialogs { private get; set; }

   protected override Task OnInitialize()
   {
      return Task.CompletedTask;
   }

   protected override async Task OnStart()
   {
      string state = GetParameter<string>("State");
      string fullUrl = GetParameter<string>("FullUrl");
      string redirectUri = GetParameter<string>("RedirectUri");
      Guid deletionUid = GetParameter<Guid>("DeletionUid");
      await Sender.Send(new DeleteAllDataRequest(state, fullUrl, redirectUri, deletionUid));
      IsDeleting = false;

      await ShowDialogs.Hint(
         Nls["Deletion of data completed"],
         Nls["You can now set up VistaSoft Cloud Drive again or uninstall it."],
         Nls["Set up again"],
         Nls["All data in the cloud has been successfully deleted."]);

      // Runs only after the hint dialog's task has completed.
      RestartUi();
      NotifyChanges();
   }
}
