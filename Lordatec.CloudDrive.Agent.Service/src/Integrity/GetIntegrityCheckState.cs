/*
 * Answers a query for integrity check state by reading the stored check state, asking the poller
 * to run now when that state says a check is due, and returning the state together with whether
 * the check process is running.
 */
using MediatR;
using Lordatec.CloudDrive.Agent.Service.Upload;

namespace Lordatec.CloudDrive.Agent.Service.Integrity;

/// <summary>
/// Gets data about the last and current integrity check.
/// </summary>
public static class GetIntegrityCheckState
{
    public sealed class Request : IRequest<IntegrityCheckStateInfo>;
    
    public sealed class Handler(
        IntegrityCheckProcess integrityCheckProcess,
        IGetIntegrityCheckState getIntegrityCheck,
        IntegrityCheckPoller poller) : IRequestHandler<Request, IntegrityCheckStateInfo>
    {
        public async Task<IntegrityCheckStateInfo> Handle(Request request, CancellationToken cancellationToken)
        {
            var checkState = await getIntegrityCheck.GetIntegrityCheckStateAsync(cancellationToken);
            if (checkState.CheckIsDue)
            {
                // The returned state is the one read before polling, so it still reports the check
                // as due.
                poller.PollNow();
            }
            
            var isRunning = integrityCheckProcess.IsRunning();

            return new IntegrityCheckStateInfo
            {
                CheckState = checkState,
                IsRunning = isRunning 
            };
        }
    }
}
