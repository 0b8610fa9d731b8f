/*
 * View model for the tray icon that polls the agent every two seconds. Each tick checks by process
 * name whether the agent runs; if so, it copies a fixed-size shared-memory block and parses it
 * into AgentData. The State setter publishes each change by raising notifications for State,
 * IconName, ToolTipContent and CanStartAgent and by re-querying commands. When a warning state
 * appears, the agent's web view opens once until the state returns to Running, Uninitialized, or
 * the process stops. The process launcher, process check and timer factory can be injected in
 * place of the defaults.
 */
using Lordatec.CloudDrive.Agent.Common.Ipc;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;
using Lordatec.CloudDrive.Agent.Common.OS;
using Lordatec.CloudDrive.Agent.Common.VistaSoft;
using JetBrains.Annotations;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Process = System.Diagnostics.Process;

namespace Lordatec.CloudDrive.Agent.Tray;

public class NotifyIconViewModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
{

    /// <summary>
    /// Armed until a warning state opens the agent UI; re-armed on Running, Uninitialized or a
    /// stopped process, so the UI opens once for each stretch of warnings.
    /// </summary>
    private bool _showUiOnNextWarning = true;
    /// <summary>
    /// Starts true, so failures before the first successful read are not logged; afterwards only
    /// the first failure after a success logs. Trace: success sets false, a failure logs and sets
    /// true, a further failure stays silent.
    /// </summary>
    private bool _hasReadError = true;
    private AgentData _state = AgentData.Uninitialized;
    private readonly Action<ProcessStartInfo> _startProcess;
    private readonly Func<string, bool> _checkIsProcessRunning;
    private readonly ISystemTimer _workTimer;

    public NotifyIconViewModel(
        ILogger<NotifyIconViewModel> log,
        ITranslateFor<NotifyIconViewModel> nls,
        Action<ProcessStartInfo>? startProcess = null,
        Func<string, bool>? checkIsProcessRunning = null,
        SimpleTimerFactory? timerFactory = null)
    {
        Log = log;
        Nls = nls;
        _startProcess = startProcess ?? (psi => Process.Start(psi));
        // Default check uses substrings: a process named exactly like the prefix matches, while
        // one containing prefix plus ".Tray" is excluded, so this tray process never counts as the
        // agent.
        _checkIsProcessRunning = checkIsProcessRunning ?? (prefix => Process.GetProcesses().Any(p => p.ProcessName.Contains(prefix) && !p.ProcessName.Contains($"{prefix}.Tray")));

        ShowCloudDriveAgentUi = new DelegateCommand
        {
            CommandAction = StartAgentUi,
            CanExecuteFunc = () => State.ServiceState != AgentData.State.Uninitialized
        };

        StartCloudDriveAgentService = new DelegateCommand
        {
            CommandAction = () =>
            {
                // The "runas" verb needs UseShellExecute to be true and asks Windows for elevation
                // before net.exe starts the service; it bypasses the injected _startProcess.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "Net.exe",
                    Arguments = "START VSCloudDriveAgent",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    Verb = "runas",
                });
            }
        };

        var interval = TimeSpan.FromMilliseconds(2000);
        // RefreshAgentState is scheduled with 2000 ms for both due time and interval, so the first
        // poll comes after two seconds.
        _workTimer = (timerFactory ?? StandardTimer.Create)(RefreshAgentState, interval, interval);
    }

    private ILogger<NotifyIconViewModel> Log { get; }
    private ITranslateFor<NotifyIconViewModel> Nls { get; }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Compares the whole AgentData value, unlike the UI command, which checks only ServiceState.
    /// </summary>
    public bool CanStartAgent => State.Equals(AgentData.Uninitialized);

    public string MenuHeaderStartCloudDrive => Nls["Start VistaSoft Cloud Drive Agent"];
    public string MenuHeaderOpenCloudDrive => Nls["Open VistaSoft Cloud Drive Agent"];

    public AgentData State
    {
        get => _state;
        private set
        {
            // Skips unchanged values, so each two-second poll does not log or raise notifications
            // when nothing changed.
            if (_state.Equals(value))
            {
                return;
            }

            Log.Info($"State changed from [{_state}] to [{value}] ");
            _state = value;
            OnPropertyChanged();
            // IconName, ToolTipContent and CanStartAgent derive from State and get no
            // notifications of their own, so each is raised here.
            CommandManager.InvalidateRequerySuggested();
            OnPropertyChanged(nameof(IconName));
            OnPropertyChanged(nameof(ToolTipContent));
            OnPropertyChanged(nameof(CanStartAgent));
        }
    }

    public ICommand StartCloudDriveAgentService { get; }

    public ICommand ShowCloudDriveAgentUi { get; }

    /// <summary>
    /// Unknown states and Uninitialized fall to Red, along with Outdated.
    /// </summary>
    public string IconName => State.ServiceState switch
    {
        AgentData.State.Running => "Green",
        AgentData.State.VistaSoftMissing => "Yellow",
        AgentData.State.NotLinkedWithLordatecId => "Yellow",
        AgentData.State.NoActiveSubscription => "Yellow",
        AgentData.State.UploadFailure => "Yellow",
        AgentData.State.RestoreFailure => "Yellow",
        AgentData.State.VistaSoftDataMismatch => "Yellow",
        AgentData.State.VistaSoftVersionMismatch => "Yellow",
        AgentData.State.Outdated => "Red",
        AgentData.State.LowStorageSpace => "Yellow",
        AgentData.State.VistaSoftEncryptionDefect => "Yellow",
        _ => "Red"
    };

    public string ToolTipContent
    {
        get
        {
            return CheckTooltipLength(State.ServiceState switch
            {
                AgentData.State.Running => Nls["VistaSoft Cloud Drive Agent is running"],
                AgentData.State.VistaSoftMissing => Nls["VistaSoft Cloud Drive Agent is running, but VistaSoft version {0} or higher is missing", VistaSoftVersionHelper.MinSupportedVersion],
                AgentData.State.NotLinkedWithLordatecId => Nls["VistaSoft Cloud Drive Agent is not linked with Lordatec-ID"],
                AgentData.State.NoActiveSubscription => Nls["VistaSoft Cloud Drive Agent has no active subscription within Lordatec-ID"],
                AgentData.State.UploadFailure => Nls["VistaSoft Cloud Drive Agent has severe upload errors, possibly due to missing paths."],
                AgentData.State.RestoreFailure => Nls["VistaSoft Cloud Drive Agent has severe restore errors. Open the app for details."],
                AgentData.State.VistaSoftDataMismatch => Nls["No files are synchronized with the cloud because of VistaSoft data set mismatch!"],
                AgentData.State.VistaSoftVersionMismatch => Nls["No files are being synchronized because of VistaSoft version mismatch!"],
                AgentData.State.VistaSoftEncryptionDefect => Nls["VistaSoft Cloud Drive Agent is running, but the VistaSoft encryption is defect."],
                AgentData.State.Outdated => Nls["VistaSoft Cloud Drive Agent is outdated"],
                AgentData.State.LowStorageSpace => Nls["The storage of your subscription is running out. Please perform an upgrade in good time."],
                _ => Nls["VistaSoft Cloud Drive Agent is not running"]
            });
        }
    }

    [Pure]
    public static string CheckTooltipLength(string text)
    {
        if (text.Length <= 127)
        {
            return text;
        }

        var lastSpaceBefore = text.LastIndexOf(' ', 123);
        return lastSpaceBefore > 0 ? text[..lastSpaceBefore] + " ..." : text[..123] + " ...";
    }

    private void RefreshAgentState(object? state)
    {
        // With the agent process absent, no read is tried; the state becomes Uninitialized and the
        // UI trigger is re-armed.
        if (!IsServiceRunning())
        {
            State = AgentData.Uninitialized;
            _showUiOnNextWarning = true;
            return;
        }

        State = Read();
        // Read returns Uninitialized on failure, so a read error also re-arms the trigger.
        switch (State.ServiceState)
        {
            case AgentData.State.Running:
            case AgentData.State.Uninitialized:
                _showUiOnNextWarning = true;
                return;
            // Every other state, including any not listed in IconName, counts as a warning and
            // opens the UI once.
            default:
                if (_showUiOnNextWarning)
                {
                    _showUiOnNextWarning = false;
                    StartAgentUi();
                }

                break;
        }
    }

    private bool IsServiceRunning()
    {
        return _checkIsProcessRunning("Lordatec.CloudDrive.Agent");
    }

    [NotNull]
    private AgentData Read()
    {
        try
        {
            // The lock is held while exactly SharedMemorySize bytes are copied into a managed
            // buffer; parsing happens on that copy.
            using var fileHandle = SharedMemory.OpenExistingWithRetry(AgentData.SharedMemoryName);
            using var handle = fileHandle.Lock();
            var sharedData = new byte[AgentData.SharedMemorySize];
            Marshal.Copy(handle.IntPtr, sharedData, 0, AgentData.SharedMemorySize);
            var result = AgentData.Read(sharedData);
            _hasReadError = false;

            return result;
        }
        catch (Exception e)
        {
            if (_hasReadError)
            {
                return AgentData.Uninitialized;
            }

            _hasReadError = true;
            Log.WarnFormat(e, "Could not read agent IPC data");
            return AgentData.Uninitialized;
        }
    }

    private void StartAgentUi()
    {
        var url = State.Url;
        // A null, relative or non-HTTP(S) URL is logged and ignored, so only web addresses reach
        // the shell.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
            (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            Log.Info("Did not open CloudDrive agent view, url [" + url + "] is not a web address");
            return;
        }

        // UseShellExecute hands the URL to the default handler for its scheme.
        _startProcess(new ProcessStartInfo(url) { UseShellExecute = true });
        Log.Info("Opened CloudDrive agent view with url [" + url + "]");
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Disposing the timer stops further polling.
    /// </summary>
    public void Dispose() => _workTimer.Dispose();
}
