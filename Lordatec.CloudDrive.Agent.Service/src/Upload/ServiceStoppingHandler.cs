/*
 * Handles the service-stopping notification by awaiting the upload loop's Stop, so the handler
 * finishes only after Stop completes.
 */
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.Framework;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

[UsedImplicitly]
public sealed class ServiceStoppingHandler : INotificationHandler<ServiceStoppingNotification>
{
   private readonly UploadLoop _loop;

   public ServiceStoppingHandler(UploadLoop loop)
   {
      _loop = loop;
   }

   public async Task Handle(ServiceStoppingNotification notification, CancellationToken cancellationToken)
   {
      await _loop.Stop();
   }
}
