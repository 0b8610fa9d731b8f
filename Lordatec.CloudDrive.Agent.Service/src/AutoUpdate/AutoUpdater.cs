/*
 * Compares the agent's own version with the one reported by IVersionApiClient. When the API
 * version is higher, it downloads the installer and hands it to InstallerStorage to save and run.
 * Both public check methods go through PerformUpdateCheck. At startup, if DeleteExistingInstaller
 * removes a leftover installer, the compare-only IsAgentOutdated is used instead. Each check
 * method first reads AutoUpdateEnabled. ScheduleUpdateRetry keeps the scheduler id of its last
 * AgentOutdatedChecker.Request in _requestUid, guarded by _lock, and moves that request where
 * possible instead of adding another.
 */
using Lordatec.CloudDrive.Agent.Service.Lifecycle.Scheduler;
using Lordatec.Framework;
using Microsoft.Extensions.Options;

namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate
{
    /// <summary>
    /// Handles auto updates of the Agent
    /// </summary>
    public sealed class AutoUpdater
    {
        /// <summary>
        /// Scheduler id of the last retry request. It is null until ScheduleUpdateRetry first
        /// schedules one.
        /// </summary>
        private Guid? _requestUid;

        private readonly object _lock = new();
        private readonly IOptions<AutoUpdateOptions> _options;
        private readonly RequestScheduler _requestScheduler;
        private readonly IVersionApiClient _apiClient;
        private readonly IDownloadInstallerClient _downloadInstallerClient;
        private readonly InstallerStorage _storage;
        private readonly ILogger<AutoUpdater> _logger;
        private readonly Version _agentVersion;

        public AutoUpdater(IOptions<AutoUpdateOptions> options, 
            RequestScheduler requestScheduler, 
            IVersionApiClient apiClient, 
            IDownloadInstallerClient downloadInstallerClient, 
            InstallerStorage storage,
            ILogger<AutoUpdater> logger,
            Version? agentVersion = null)
        {
            _options = options;
            _requestScheduler = requestScheduler;
            _apiClient = apiClient;
            _downloadInstallerClient = downloadInstallerClient;
            _storage = storage;
            _logger = logger;
            // Without an explicit version, a fixed built-in version is used. Passing one lets the
            // comparison run against any value.
            _agentVersion = agentVersion ?? Version.Parse("26.10.2.60588");
        }

        public async Task<UpdateCheckResult> PerformUpdateCheckOnStartUp()
        {
            if (!_options.Value.AutoUpdateEnabled)
            {
                return new UpdateCheckResult(false, null);
            }

            // Check if an installer exists that we abandoned before, but could now delete
            if (_storage.DeleteExistingInstaller())
            {
                // After a leftover installer is removed, this start only compares versions and
                // does not download or run an installer.
                _logger.Info("Deleted existing installer file, no update will be performed.");
                return await IsAgentOutdated();
            }

            var result = await PerformUpdateCheck(true);

            return result;
        }

        /// <summary>
        /// Returns null rather than a result when disabled, and AgentOutdatedChecker.Handler then
        /// skips all updates. Otherwise the check can download and run an installer.
        /// </summary>
        public async Task<UpdateCheckResult?> PerformUpdateCheckOnOutdated()
        {
            if (!_options.Value.AutoUpdateEnabled)
            {
                return null;
            }
            var result = await PerformUpdateCheck();
            return result;
        }

        /// <summary>
        /// Moves the stored retry to one hour from now. If there is no stored id, or Reschedule
        /// returns false, a new Request is scheduled and its id is stored. The lock keeps
        /// concurrent callers from both scheduling new requests.
        /// </summary>
        public void ScheduleUpdateRetry()
        {
            var nextUpdate = SystemTime.Now().AddHours(1);
            lock (_lock)
            {
                if (_requestUid.HasValue)
                {
                    if (_requestScheduler.Reschedule(_requestUid.Value, nextUpdate))
                        return;
                }

                _requestUid = _requestScheduler.Schedule(new AgentOutdatedChecker.Request(), nextUpdate);
            }
        }

        

        /// <summary>
        /// Compare-only check. Example: agent 2.0 with API 3.0 gives (true, info), agent 3.0 with
        /// API 2.0 gives (true, null), and equal versions give (false, info). An HTTP failure
        /// counts as current, while any other failure reports outdated.
        /// </summary>
        private async Task<UpdateCheckResult> IsAgentOutdated()
        {
            // check if auto updates are enabled
            if (!_options.Value.AutoUpdateEnabled)
            {
                return new UpdateCheckResult(false, null);
            }
            OnlineVersionInfo? apiVersionInfo = null;
            try
            {
                apiVersionInfo = await _apiClient.CheckVersion();
                _logger.Info($"AgentVersion is {_agentVersion} and API Version is {apiVersionInfo.ApplicationVersion}");

                // A response without a version can't be compared, so the agent is treated as
                // current.
                if (apiVersionInfo.Version == null)
                {
                    return new UpdateCheckResult(false, null);
                }

                // normal case
                if (_agentVersion > apiVersionInfo.Version)
                {
                    return new UpdateCheckResult(true, null);
                }

                // downgrade case
                if (_agentVersion < apiVersionInfo.Version)
                {
                    return new UpdateCheckResult(true, apiVersionInfo);
                }

                return new UpdateCheckResult(false, apiVersionInfo);
                
            }
            catch (HttpRequestException e)
            {
                // No error, since we want to start the service even if the api is not available
                _logger.Warn("Could not determine version on startup, proceed with agent start up.", e);
                return new UpdateCheckResult(false, null);
            }
            catch (Exception e)
            {
                // An error other than an expected, then we want to advise the user there might be a problem on the Agent regardless of the Api up-to-date check status 
                _logger.Error("Failed to check if agent is outdated.", e);
                // apiVersionInfo is still null here if CheckVersion itself threw.
                return new UpdateCheckResult(true, apiVersionInfo);
            }
        }

        /// <summary>
        /// Full check. startUp only changes how an unreachable API or a missing version is handled;
        /// at startup both are reported as current. Example: agent 2.0 with API 3.0 downloads from
        /// DownloadUri, runs SaveAndRunInstaller and returns (true, info).
        /// </summary>
        private async Task<UpdateCheckResult> PerformUpdateCheck(bool startUp = false)
        {
            OnlineVersionInfo? apiVersionInfo = null;
            // Check the api if a new build is available and download it
            try
            {
                try
                {
                    apiVersionInfo = await _apiClient.CheckVersion();
                }
                catch (HttpRequestException e)
                {
                    if (startUp)
                    {
                        // No error, since we want to start the service even if the api is not available
                        _logger.Warn("Could not determine version on startup, proceed with agent start up", e);
                        return new UpdateCheckResult(false, null);
                    }

                    // Outside startup, the HTTP failure is rethrown to the outer catch, which logs
                    // it and reports outdated with no version info.
                    throw;
                }
                if (startUp && apiVersionInfo.Version == null)
                {
                    // No error, since we want to start the service even if the api information for version of the agent is not available
                    _logger.Warn("Could not determine version on startup as api didn't provide a version, proceed with agent start up.");
                    return new UpdateCheckResult(false, null);
                }

                // Normal case
                if (_agentVersion == apiVersionInfo.Version)
                {
                    _logger.Info($"Update check finished. VistaSoft Cloud Drive is up to date with version {_agentVersion}.");
                    return new UpdateCheckResult(false, apiVersionInfo);
                }
                
                // Downgrade case
                if (_agentVersion > apiVersionInfo.Version || apiVersionInfo.Version == null)
                {
                    _logger.Info($"Update check finished. Api version {apiVersionInfo.ApplicationVersion} is missing or lower than Agent version {_agentVersion}.");
                    return new UpdateCheckResult(true, null);
                }
                
                _logger.Info($"Download and start silent installer to update version {_agentVersion} to {apiVersionInfo.ApplicationVersion}.");
                var installerStream = await _downloadInstallerClient.Download(apiVersionInfo.DownloadUri);
                await _storage.SaveAndRunInstaller(installerStream);

                return new UpdateCheckResult(true, apiVersionInfo);
            }
            catch (Exception e)
            {
                _logger.Error("Update check failed.", e);
                // Any failure, including a failed download or installer run, reports outdated.
                // apiVersionInfo is kept if CheckVersion had already succeeded.
                return new UpdateCheckResult(true, apiVersionInfo);
            }
        }
    }
}
