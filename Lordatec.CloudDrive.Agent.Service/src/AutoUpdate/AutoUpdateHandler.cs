/*
 * When the service starts, runs AutoUpdater's startup check and stores the outcome in the
 * LinkStatus document under key "1", creating that document if it is missing. An outdated result
 * also schedules a retry. No AgentOutdatedNotification is published here.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Common.Documents;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate
{
    /// <summary>
    /// Handles the <see cref="ServiceStartingNotification"/> Notification to
    /// check for a service update 
    /// </summary>
    public sealed class AutoUpdateHandler : INotificationHandler<ServiceStartingNotification>
    {
        private readonly AutoUpdater _autoUpdater;
        private readonly IRepository<LinkStatus> _linkStatus;
        
        public AutoUpdateHandler(
            IRepository<LinkStatus> linkStatus,
            AutoUpdater autoUpdater)
        {
            _autoUpdater = autoUpdater;
            _linkStatus = linkStatus;
        }
        
        public async Task Handle(ServiceStartingNotification notification, CancellationToken cancellationToken)
        {
            // The startup check never returns null. When auto update is disabled it reports not
            // outdated, so the status is reset.
            var result = await _autoUpdater.PerformUpdateCheckOnStartUp();

            var linkStatus = await _linkStatus.GetAsync("1") ?? new LinkStatus();
            if (result.IsOutdated)
            {
                linkStatus.Outdated = true;
                // Outdated results without version info, such as a failed check, leave both
                // required-version fields null.
                linkStatus.RequiredAgentVersion = result.VersionInfo?.Version;
                linkStatus.RequiredAgentDownloadUri = result.VersionInfo?.DownloadUri;
            }
            else
            {
                linkStatus.Outdated = false;
                linkStatus.RequiredAgentVersion = null;
                linkStatus.RequiredAgentDownloadUri = null;
            }

            await _linkStatus.UpsertAsync(linkStatus);
            
            // Retry a check if outdated in an hour
            if (result.IsOutdated)
            {
                _autoUpdater.ScheduleUpdateRetry();
            }
        }
    }
}
