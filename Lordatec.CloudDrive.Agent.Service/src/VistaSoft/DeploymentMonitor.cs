/*
 * Pauses and resumes the upload loop around deployments that other processes announce through
 * named Windows kernel objects. A service start notification launches one long-running background
 * loop, and a stop notification cancels it through the shared _stopToken and then waits for
 * _monitorTask. On each pass the loop takes a machine-wide mutex and opens the deployment-request
 * event. If that event stays unset for the resume delay, uploads resume until the event fires, and
 * then they pause. The mutex is then released, the loop sleeps for the resume delay, and it
 * repeats until cancelled.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.Framework.Common;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

public sealed class DeploymentMonitor : INotificationHandler<ServiceStartedNotification>,
    INotificationHandler<ServiceStoppingNotification>
{
    private readonly ILogger<DeploymentMonitor> _log;
    private readonly int _resumeDelay;
    private readonly UploadLoopPause _uploadPause;
    /// <summary>
    /// WaitAny returns the array position of the handle that fired, and the token's handle is
    /// always placed second.
    /// </summary>
    private const int CancellationTokenIndex = 1;
    private CancellationTokenSource? _stopToken;
    private Task? _monitorTask;

    /// <summary>
    /// resumeDelay is in milliseconds; the default 5000 means five seconds both for the event wait
    /// and for the sleep between passes.
    /// </summary>
    public DeploymentMonitor(UploadLoopPause uploadPause, ILogger<DeploymentMonitor> log, int resumeDelay = 5000)
    {
        _log = log;
        _resumeDelay = resumeDelay;
        _uploadPause = uploadPause;
    }

    public Task Handle(ServiceStartedNotification notification, CancellationToken cancellationToken)
    {
        StartMonitorTask();
        return Task.CompletedTask;
    }

    public async Task Handle(ServiceStoppingNotification notification, CancellationToken cancellationToken)
    {
        await StopMonitorTask();
    }

    private async Task StopMonitorTask()
    {
        _log.Info("Stop MonitorTask.");
        if (_stopToken != null)
        {
            // Cancelling sets the token's wait handle, which wakes whichever WaitAny the loop is
            // blocked in.
            await _stopToken.CancelAsync();
            if (_monitorTask != null)
            {
                // SuppressThrowing lets the stop complete even if the monitor task faulted or was
                // cancelled.
                await _monitorTask.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }
        }
    }

    private void StartMonitorTask()
    {
        _log.Info("Start MonitorTask.");
        // Only a task that is still running is kept; after it finishes, a fresh token source and
        // task replace the old ones.
        if (_monitorTask?.Status == TaskStatus.Running)
        {
            return;
        }

        _stopToken = new CancellationTokenSource();
        // LongRunning asks for a dedicated thread, since the loop blocks on kernel waits and
        // Thread.Sleep for long periods.
        _monitorTask = Task.Factory.StartNew(() => MonitorDeployment(_stopToken.Token), TaskCreationOptions.LongRunning);
    }

    private void MonitorDeployment(CancellationToken cancellationToken)
    {
        using var mutex = CreateMutex();
        _log.Info("Mutex created.");
        do
        {
            try
            {
                // If the mutex is held elsewhere, this blocks until it is freed or monitoring is
                // cancelled.
                var waitHandleIndex = WaitHandle.WaitAny([mutex, cancellationToken.WaitHandle]);
                if (waitHandleIndex == CancellationTokenIndex)
                {
                    _log.Info("Monitoring cancelled.");
                    return;
                }
            }
            catch (AbandonedMutexException)
            {
            }

            // An abandoned mutex still counts as acquired by this thread, so the pass continues as
            // if the wait succeeded.
            _log.Info("Mutex acquired.");
            try
            {
                using var eventWaitHandle = CreateEventWaitHandle("Global\\VistaSoftDeploymentRequested");
                _log.Info("EventWaitHandle created.");
                // A signal within the delay means a deployment request is already pending, so
                // uploads are left untouched; after a 5000 ms timeout with no signal, uploads
                // resume.
                var isSignaled = eventWaitHandle.WaitOne(_resumeDelay);
                if (isSignaled == false)
                {
                    _uploadPause.Resume(cancellationToken);
                    // The event is auto-reset, so this successful wait also clears it for the next
                    // pass.
                    var index = WaitHandle.WaitAny([eventWaitHandle, cancellationToken.WaitHandle]);
                    if (index == CancellationTokenIndex)
                    {
                        _log.Info("Monitoring cancelled.");
                        return;
                    }

                    _log.Info("EventWaitHandle has been set.");
                    _uploadPause.Pause(cancellationToken);
                }
            }
            finally
            {
                // Runs on every path after the mutex is taken, including the cancel return; it
                // must run on the same thread that acquired the mutex.
                mutex.ReleaseMutex();
                _log.Info("Mutex released.");
            }

            // This sleep ignores the token, so a stop request can take up to the resume delay to
            // be noticed here.
            Thread.Sleep(_resumeDelay);
        } while (cancellationToken.IsCancellationRequested == false);
    }

    private EventWaitHandle CreateEventWaitHandle(string eventName)
    {
        // Named events exist on Windows only; elsewhere no other process can signal this one.
        if (!OperatingSystem.IsWindows())
            return new EventWaitHandle(false, EventResetMode.AutoReset);

        var eventWaitHandleSecurity = new EventWaitHandleSecurity();
        // The rule grants the Everyone group full control, so processes under other accounts can
        // open and signal the event.
        eventWaitHandleSecurity.AddAccessRule(new EventWaitHandleAccessRule(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.FullControl,
            AccessControlType.Allow));

        var eventWaitHandle = EventWaitHandleAcl.Create(false, EventResetMode.AutoReset, eventName, out _,
            eventWaitHandleSecurity);
        return eventWaitHandle;
    }

    private Mutex CreateMutex()
    {
        // The deployment runs on Windows only, and elsewhere a named mutex cannot be waited on
        // together with other handles.
        if (!OperatingSystem.IsWindows())
            return new Mutex(false);

        var mutexSecurity = new MutexSecurity();
        mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));

        // The Global prefix puts the mutex in the machine-wide namespace, so all sessions share
        // it.
        var mutex = MutexAcl.Create(false, "Global\\ResourceControllerDeployAndRun",out _, mutexSecurity);
        return mutex;
    }
}
