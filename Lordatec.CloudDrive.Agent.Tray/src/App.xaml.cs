/*
 * Starts the tray app as a single instance: a named mutex lets the first process continue, and any
 * later one shuts down at once. The first instance builds a generic host for configuration,
 * logging, translations and the tray view model, then binds that view model to the taskbar icon
 * found in resources. A long-running task waits on a per-process named semaphore; when another
 * process releases it, a toast appears and the dispatcher shuts down.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;
using Lordatec.CloudDrive.Agent.Common.VistaSoft;
using H.NotifyIcon;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Lordatec.CloudDrive.Agent.Tray;

/// <summary>
/// Interaction logic for App.xaml.
/// </summary>
public partial class App
{

    private ITranslateFor<App> Nls => _nls ?? throw new InvalidOperationException("Nls not setup");

    private static readonly Mutex Mutex = new Mutex(true, "SingleInstance_VistaSoftCloudDriveTray");
    private static bool _ownsMutex;

    protected override void OnStartup(StartupEventArgs e)
    {
        if (SingleInstanceCheck())
        {
            var builder = Host.CreateApplicationBuilder(e.Args);
            builder.AddVistaSoftConfig(out var vsOptions);

            // In Development, logs go to "Data" beside the executable. Otherwise they go to a
            // "VistaSoft Cloud Drive" folder beside the parent of DataPath. With no DataPath, the
            // fallback CommonApplicationData\Lordatec\Dummy puts logs in
            // CommonApplicationData\Lordatec\VistaSoft Cloud Drive.
            var dataDir = builder.Environment.IsDevelopment() ? Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, "Data") : Path.Combine(Path.GetDirectoryName(vsOptions.DataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lordatec", "Dummy"))!, "VistaSoft Cloud Drive");
            builder.UseLog4NetLogging(dataDir, "CloudDriveTray", true);

            var services = builder.Services;
            services.AddNativeLanguageSupport(Assembly.GetExecutingAssembly());
            services.AddSingleton<NotifyIconViewModel>();
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var serviceProvider = builder.Build().Services;
            serviceProvider.ConnectTranslatorRegistry();
            serviceProvider.ConnectUnhandledExceptionLogger();

            // Resolving the singleton runs its constructor, which starts the two-second polling
            // timer before the tray icon exists.
            var notifyViewModel = serviceProvider.GetRequiredService<NotifyIconViewModel>();

            base.OnStartup(e);

            _nls = serviceProvider.GetRequiredService<ITranslateFor<App>>();
            _log = serviceProvider.GetRequiredService<ILogger<App>>();

            DispatcherUnhandledException += OnDispatcherUnhandledException;

            // Without this resource there is nothing to bind the view model to, so the app shuts
            // down rather than run with no visible icon.
            if (TryFindResource("NotifyIcon") is not TaskbarIcon notifyIcon)
            {
                _log?.Error("Could not find the NotifyIcon resource, no tray icon and no notifications.");
                Shutdown();
                return;
            }

            _notifyIcon = notifyIcon;
            _notifyIcon.DataContext = notifyViewModel;
            // H.NotifyIcon creates an icon kept in resources only on request (Hardcodet did it on construction).
            _notifyIcon.ForceCreate(enablesEfficiencyMode: false);

            // LongRunning gives the wait its own thread, because it may block for the whole
            // lifetime of the process.
            Task.Factory.StartNew(WaitForUpdateSignalAndShutdown, TaskCreationOptions.LongRunning);

            _log?.Info("Started with arguments [" + string.Join(" ", e.Args) + "]");

            // Arguments are matched as whole strings, so only an exact "updateSuccess" or
            // "updateFailure" shows a toast; if both are present, only the success toast appears.
            if (e.Args.Contains("updateSuccess"))
            {
                ShowNotification(Nls["VistaSoft Cloud Drive update finished!"]);
            }
            else if (e.Args.Contains("updateFailure"))
            {
                ShowNotification(Nls["VistaSoft Cloud Drive update failed!"]);
            }
        }
        else
        {
            Shutdown();
        }
    }

    private static bool SingleInstanceCheck()
    {
        // The zero timeout makes this a non-blocking test: true when this process acquires the
        // mutex, false when another instance holds it; OnExit relies on the stored result.
        _ownsMutex = Mutex.WaitOne(TimeSpan.Zero, true);
        return _ownsMutex;
    }

    private TaskbarIcon? _notifyIcon;
    private ITranslateFor<App>? _nls;
    private ILogger<App>? _log;

    /// <summary>
    /// Called from both the UI thread and the update-wait thread; any toast failure is logged as a
    /// warning and swallowed, so neither caller is interrupted.
    /// </summary>
    private void ShowNotification(string message)
    {
        try
        {
            _log?.Info("Showing notification [" + message + "]");
            new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder().AddText(message).Show();
        }
        catch (Exception e)
        {
            _log?.Warn("Could not show notification [" + message + "]", e);
        }
    }

    private void WaitForUpdateSignalAndShutdown()
    {
        // The name includes this process id, so a signaller must target a specific tray process;
        // the Global prefix puts it in the machine-wide namespace so processes in other sessions
        // can open it.
        var semaphoreName = $"Global\\AgentTrayUpdate_{Process.GetCurrentProcess().Id}";
        // Initial count 0 and maximum 1: WaitOne blocks until some process releases the semaphore
        // once.
        using var semaphore = new Semaphore(0, 1, semaphoreName);

        SetSemaphoreSecurity(semaphore);

        if (!semaphore.WaitOne())
        {
            return;
        }

        ShowNotification(Nls["VistaSoft Cloud Drive update started!"]);

        Dispatcher.InvokeShutdown();
    }

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        _log?.Error("Unhandled exception on the UI thread!", e.Exception);
        // Marking the exception handled keeps the tray running after a UI-thread exception instead
        // of ending the process.
        e.Handled = true;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        if (_ownsMutex)
        {
            Mutex.ReleaseMutex();
        }
        Mutex.Close();
        _notifyIcon?.Dispose();
        base.OnExit(e);
    }

    private static void SetSemaphoreSecurity(Semaphore semaphore)
    {
        var semaphoreSecurity = new SemaphoreSecurity();
        // Grants the world SID full control, so processes under other accounts can open and
        // release the semaphore.
        semaphoreSecurity.AddAccessRule(new SemaphoreAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), SemaphoreRights.FullControl, AccessControlType.Allow));
        semaphore.SetAccessControl(semaphoreSecurity);
    }
}
