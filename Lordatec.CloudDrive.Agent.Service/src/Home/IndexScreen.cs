/*
 * Decides where the root page sends the user: a setup error comes first, then a pending restore,
 * then the dashboard if linked, otherwise setup. InitializeIndex runs on initialization and again
 * on configuration-change and agent-outdated notifications. Those notifications also call
 * NotifyChanges, so the view redirects anew.
 */
#region

using System;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Agent.Service.AutoUpdate;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Restore;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Setup;
using Lordatec.CloudDrive.Agent.Service.UI;

#endregion

namespace Lordatec.CloudDrive.Agent.Service.Home;

public sealed class IndexScreen : Screen,
   IObserveNotificationAsync<VistaSoftConfigChangedNotification>,
   IObserveNotificationAsync<AgentOutdatedNotification>
{
   public IndexScreen(Lordatec.CloudDrive.Common.UnitOfWork.ISendRequest sender)
      : base(sender)
   {
   }

   public SetupError InitializationError { get; private set; }

   public RedirectTarget Target { get; private set; }

   public async Task On(VistaSoftConfigChangedNotification notification)
   {
      await InitializeIndex();
      NotifyChanges();
   }

   public async Task On(AgentOutdatedNotification notification)
   {
      await InitializeIndex();
      NotifyChanges();
   }

   protected override async Task OnInitialize()
   {
      await InitializeIndex();
   }

   private async Task InitializeIndex()
   {
      GetSetupStatusResponse setupStatus = await Sender.Send(new GetSetupStatusRequest());

      // Assigned on every run, so a later successful check clears an earlier error. When an error
      // is set, Target keeps its previous value.
      InitializationError = setupStatus.SetupError;
      if (InitializationError != null)
      {
         return;
      }

      // Any non-null restore status, whatever its content, sends the user to restore.
      if (await Sender.Send(new GetRestoreStatusRequest()) is { } status)
      {
         Target = RedirectTarget.Restore;
      }
      else
      {
         Target = setupStatus.IsLinked ? RedirectTarget.Dashboard : RedirectTarget.Setup;
      }
   }

   public enum RedirectTarget
   {
      Dashboard,
      Setup,
      Restore
   }
}
