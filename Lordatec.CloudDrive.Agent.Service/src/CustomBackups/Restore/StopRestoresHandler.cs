/*
 * MediatR handler that calls RestoreControl.StopAll both when unlinking from LordatecId and when
 * the service is stopping, awaiting it in each case; the cancellation token is not passed on.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public sealed class StopRestoresHandler : INotificationHandler<UnlinkingFromLordatecIdNotification>, // NOSONAR
   INotificationHandler<ServiceStoppingNotification>
{
   private readonly RestoreControl _control;

   public StopRestoresHandler(RestoreControl control)
   {
      _control = control;
   }

   public async Task Handle(UnlinkingFromLordatecIdNotification notification, CancellationToken cancellationToken)
   {
      await _control.StopAll();
   }

   public async Task Handle(ServiceStoppingNotification notification, CancellationToken cancellationToken)
   {
      await _control.StopAll();
   }
}
