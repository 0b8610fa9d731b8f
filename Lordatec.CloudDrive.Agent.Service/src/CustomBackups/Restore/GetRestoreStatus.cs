/*
 * MediatR query that returns one status entry for each restore that the shared RestoreControl
 * reports as running. The lookup is synchronous, so the handler wraps it in a completed task.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public static class GetRestoreStatus
{
    /// <summary>
    /// Carries no parameters.
    /// </summary>
    public sealed class Request : IRequest<CustomRestoreStatus[]>
    {
    }

    public sealed class Handler : IRequestHandler<Request, CustomRestoreStatus[]>
    {
        private readonly RestoreControl _control;

        public Handler(RestoreControl control)
        {
            _control = control;
        }

        public Task<CustomRestoreStatus[]> Handle(Request request, CancellationToken cancellationToken)
        {
            return Task.FromResult(_control.GetStatusOfAllRunning());
        }
    }
}
