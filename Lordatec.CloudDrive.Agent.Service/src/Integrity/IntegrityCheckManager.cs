/*
 * Decides when the integrity check runs, reacting to service lifecycle, restore and account-link
 * events and to two requests. Starts go to the singleton process and deferrals go to the singleton
 * poller, whose scheduled due-check request returns here as CheckIfIntegrityCheckIsDueRequest.
 * Before starting, handlers read the link status and active restore records, both stored under key
 * "1", plus the upload permission. Stop-type events stop the process and cancel the pending poll.
 * The process cancels polling while it runs and schedules a poll an hour later when it ends.
 */
using System.Net;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Agent.Service.Restore;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.Documents;

namespace Lordatec.CloudDrive.Agent.Service.Integrity;

public sealed class IntegrityCheckManager :
    IRequestHandler<StartIntegrityCheckRequest>,
    IRequestHandler<CheckIfIntegrityCheckIsDueRequest>,
    INotificationHandler<ServiceStartedNotification>,
    INotificationHandler<ServiceStoppingNotification>,
    INotificationHandler<RestoreStartedNotification>,
    INotificationHandler<RestoreFinishedNotification>,
    INotificationHandler<LinkedToLordatecIdNotification>,
    INotificationHandler<UnlinkedFromLordatecIdNotification>
{
    private readonly IntegrityCheckProcess _process;
    private readonly IntegrityCheckPoller _poller;
    private readonly IGetIntegrityCheckState _getIntegrityCheckState;
    private readonly IRepository<LinkStatus> _linkStatus;
    private readonly IRepository<ActiveRestore> _restore;
    private readonly IProvideVistaSoftInfo _vistaSoftInfo;
    private readonly UploadLoopPause _uploadLoopPause;
    private readonly ILogger _logger;

    public IntegrityCheckManager(
        IntegrityCheckProcess process,
        IntegrityCheckPoller poller,
        IGetIntegrityCheckState getIntegrityCheckState,
        IRepository<LinkStatus> linkStatusRepo,
        IRepository<ActiveRestore> restore,
        IProvideVistaSoftInfo vistaSoftInfo,
        UploadLoopPause uploadLoopPause,
        ILogger<IntegrityCheckManager> logger
    )
    {
        _process = process;
        _poller = poller;
        _getIntegrityCheckState = getIntegrityCheckState;
        _linkStatus = linkStatusRepo;
        _restore = restore;
        _vistaSoftInfo = vistaSoftInfo;
        _uploadLoopPause = uploadLoopPause;
        _logger = logger;
    }
    
    /// <summary>
    /// Makes no start decision itself; it schedules an immediate due-check, which the scheduler
    /// loop picks up within about a second.
    /// </summary>
    public Task Handle(ServiceStartedNotification notification, CancellationToken ct)
    {
        _poller.PollNow();
        return Task.CompletedTask;
    }

    public async Task Handle(LinkedToLordatecIdNotification notification, CancellationToken ct)
    {
        var restore = await _restore.GetAsync("1");
        // A missing restore record counts as finished because null falls back to true; an
        // unfinished restore during linking is rejected.
        Check.State(restore?.IsFinished ?? true, "Cannot have restore active during linking");
        
        var linkStatus = notification.LinkStatus;
        Check.State(linkStatus.IsLinked, "Expected link status to be set when receiving linked notification");

        // Linking starts a check at once when upload is allowed, without asking the server whether
        // one is due; otherwise the due-check is deferred an hour.
        if (linkStatus.CanUpload(_vistaSoftInfo))
        {
            _process.Start();
        }
        else
        {
            _poller.PollLater();
        }
    }

    public Task Handle(RestoreFinishedNotification notification, CancellationToken ct)
    {
        // A cancelled restore only schedules an immediate due-check, while a completed restore
        // starts a check directly.
        if (notification.WasCancelled)
        {
            _poller.PollNow();
        }
        else
        {
            _process.Start();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stops and awaits any running check, then restarts it only if it had been running or the
    /// server config changed, and upload is allowed; otherwise it schedules an immediate due-check.
    /// An unlinked or outdated agent, or an unfinished restore, returns without this method
    /// scheduling any poll.
    /// </summary>
    public async Task HandleInitializeUploads(bool serverConfigChanged)
    {
        // Read before Stop, because once the awaited run ends IsRunning reports false.
        var wasRunning = _process.IsRunning();
        
        await _process.Stop();
        
        var linkStatus = await _linkStatus.GetAsync("1") ?? new LinkStatus();
        if (!linkStatus.IsLinked || linkStatus.Outdated)
        {
            return;
        }
        var restore = await _restore.GetAsync("1");
        // Only a record with IsFinished false blocks here; a missing record does not.
        if (restore?.IsFinished == false)
        {
            return;
        }

        if ((wasRunning || serverConfigChanged) && linkStatus.CanUpload(_vistaSoftInfo))
        {
            _process.Start();
        }
        else
        {
            _poller.PollNow();
        }
    }

    public async Task Handle(RestoreStartedNotification notification, CancellationToken ct)
    {
        // The order matters: the awaited run's finally block schedules a poll an hour out, and
        // cancelling afterwards removes that poll. The stop and unlink handlers below rely on the
        // same order.
        await _process.Stop();
        _poller.CancelPolling();
    }

    public async Task Handle(ServiceStoppingNotification notification, CancellationToken ct)
    {
        await _process.Stop();

        _poller.CancelPolling();
    }

    public async Task Handle(UnlinkedFromLordatecIdNotification notification, CancellationToken cancellationToken)
    {
        await _process.Stop();
        
        _poller.CancelPolling();
    }

    /// <summary>
    /// Manual start: each unmet condition is reported through Check.State instead of being
    /// deferred, and the server's due state is never consulted.
    /// </summary>
    public async Task Handle(StartIntegrityCheckRequest request, CancellationToken ct)
    {
        Check.State(!_uploadLoopPause.IsPaused,
            "Cannot start integrity check right now because the upload loop is paused.");
        
        var restore = await _restore.GetAsync("1");
        Check.State(restore?.IsFinished ?? true,
            "Cannot start integrity check right now because there is an active restore.");
        
        var linkStatus = await _linkStatus.GetAsync("1") ?? new LinkStatus();

        Check.State(linkStatus.IsLinked && linkStatus.CanUpload(_vistaSoftInfo),
            "Cannot start integrity check right now because agent is not linked to account.");
        
        Check.State(!linkStatus.Outdated,
            "Cannot start integrity check right now because agent is outdated");

        _process.Start();
    }
    
    /// <summary>
    /// Runs from the scheduled poll. If a check is already running, or the agent is unlinked or
    /// outdated, or a restore is unfinished, it returns without scheduling another poll. No upload
    /// permission or a paused upload loop defers an hour. Otherwise the server state decides.
    /// </summary>
    public async Task Handle(CheckIfIntegrityCheckIsDueRequest isDueRequest, CancellationToken ct)
    {
        if (_process.IsRunning())
        {
            return;
        }

        var linkStatus = await _linkStatus.GetAsync("1") ?? new LinkStatus();
        if (linkStatus is not { IsLinked: true, Outdated: false })
        {
            return;
        }

        var activeRestore = await _restore.GetAsync("1");
        // A missing restore record counts as finished here.
        if (activeRestore is not null and { IsFinished: false })
        {
            return;
        }

        if (!linkStatus.CanUpload(_vistaSoftInfo))
        {
            _poller.PollLater();
            return;
        }

        if (_uploadLoopPause.IsPaused)
        {
            _poller.PollLater();
            return;
        }
        
        IntegrityCheckStateBrief state;
        try
        {
            state = await _getIntegrityCheckState.GetIntegrityCheckStateAsync(ct);
        }
        catch (HttpRequestException e) when (e.StatusCode is >= HttpStatusCode.BadRequest and < HttpStatusCode.InternalServerError)
        {
            _logger.Warn("Failed to check integrity check state, will not retry later.", e);
            return;
        }
        catch (HttpRequestException e)
        {
            _logger.Warn("Failed to check integrity check state, will retry later.", e);
            _poller.PollLater();
            return;
        }

        // A due check starts now; otherwise the next poll is set an hour ahead.
        if (state.CheckIsDue)
        {
            _process.Start();
            return;
        }
        
        _poller.PollLater();
    }
}
