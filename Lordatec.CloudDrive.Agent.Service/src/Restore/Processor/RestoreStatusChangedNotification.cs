/*
 * Passes a restore status snapshot to MediatR handlers, together with whether errors existed
 * before the change, so handlers can tell when a restore enters or leaves an error state.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    public class RestoreStatusChangedNotification : INotification
    {
        public required RestoreStatus Status { get; init; }

        public required bool HadErrors { get; init; }

        public bool ErrorStateHasChanged => Status.HasError != HadErrors;
    }


    public sealed class RestoreStartedNotification : RestoreStatusChangedNotification
    {
        [SetsRequiredMembers]
        public RestoreStartedNotification(RestoreStatus initialStatus)
        {
            Status = initialStatus;
            // A just-started restore counts as having had no errors, so ErrorStateHasChanged is
            // true only if the initial status already has an error.
            HadErrors = false;
        }
    }
}
