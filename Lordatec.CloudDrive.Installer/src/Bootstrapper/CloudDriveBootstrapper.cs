/*
 * Runs as the WiX managed bootstrapper application for the installer bundle, driving the engine
 * through detect, plan and apply while an InstallerApplication object shows the UI or runs
 * silently. Run takes a per-bundle mutex and looks up the install and data folders from the
 * registry of an existing imaging software installation. It then attaches the engine handlers,
 * calls Engine.Detect and blocks in the UI loop. Detect handlers choose the operation and either
 * show the UI or plan straight away. The UI calls DoInstall, which plans, and OnPlanComplete then
 * applies. The handlers talk to each other through the private fields, so they depend on the
 * engine raising detect events before plan events and plan events before apply events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using static System.Diagnostics.Process;
using Microsoft.Win32;
using WixToolset.Mba.Core;
using Lordatec.Installer;
using Lordatec.Installer.Bootstrapper;
using Lordatec.Installer.Provider;

namespace Lordatec.CloudDrive.Installer.Bootstrapper
{
    /// <summary>
    /// Every engine handler below is attached in Run before Engine.Detect; none of them keeps state
    /// except in the fields that follow.
    /// </summary>
    public class CloudDriveBootstrapper : CustomBootstrapper
    {
        /// <summary>
        /// Created in Run before the precondition check, because the dialogs and every later
        /// handler call into it.
        /// </summary>
        private InstallerApplication _app;
        /// <summary>
        /// Action most recently passed to Engine.Plan; OnPlanPackageBegin turns it into each
        /// package's request state, and it is passed on to OnInstallationComplete.
        /// </summary>
        private LaunchAction _plannedAction;
        /// <summary>
        /// Set when this running bundle is older than a related bundle that launched it with an
        /// Upgrade relation; the package is then uninstalled without UI and progress and deployment
        /// messages are not forwarded.
        /// </summary>
        private bool _isRemoveOnUpdate;
        /// <summary>
        /// Set when resuming after a pending reboot; OnPlanPackageBegin then skips packages until
        /// it reaches the forced-restart package.
        /// </summary>
        private bool _skipRebootPackages;
        /// <summary>
        /// Set for an upgrade-related bundle unless the case is treated as a downgrade; an absent
        /// package is then shown as Update instead of Install.
        /// </summary>
        private bool _isUpdateFromPreviousVersion;
        /// <summary>
        /// Anything other than None turns the exit code into 3010, the Windows restart-required
        /// code, makes shutdown request a restart and stops Run from copying logs.
        /// </summary>
        private ApplyRestart _restartRequired;

        /// <summary>
        /// Both log paths are read only in OnApplyComplete on the no-restart path; until then they
        /// stay null and CopyLogs copies nothing.
        /// </summary>
        private string _bundleLog;
        private string _vistaSoftBundleLog;
        /// <summary>
        /// Stays 0 unless a failed precondition, plan, execute or elevate/apply error sets it to
        /// -1.
        /// </summary>
        private int _exitCode;

        /// <summary>
        /// Stays null when no install or data folder is found in the registry, which turns CopyLogs
        /// into a no-op.
        /// </summary>
        private string _logTargetFolder;
        private bool _uiModeQuiet;
        /// <summary>
        /// Set by EngineQuit so the fatal-error handler in Run does not open a dialog after
        /// quitting has already been requested.
        /// </summary>
        private bool _engineQuitRequested;

        public CloudDriveBootstrapper(IEngine engine, IBootstrapperCommand command): base(engine,command)
        {
        }

        /// <summary>
        /// Expression-bodied, so each access builds a new ProductInfo; the registry roots are tried
        /// in list order, and the package id compared in the detect and MSI-message handlers comes
        /// from here.
        /// </summary>
        public static ProductInfo ProductInfo => new ProductInfo(
            name: "VistaSoft Cloud Drive",
            bundleId: new Guid("81FF29D4-A90E-4376-8E38-D0B8F50061F5"),
            productUpgradeId: new Guid("C2CC19EF-4CB9-4648-9424-30ED718FB892"),
            packageUid: new Guid("12455149-6496-44db-bfbd-3254b8309b1a"),
            agentDisplayName: "VistaSoft Cloud Drive Agent",
            agentServiceName: "VSCloudDriveAgent",
            agentExecutableName: "Lordatec.CloudDrive.Agent.Service.exe",
            manufacturer: "DÜRR DENTAL",
            imagingSoftwareRegistryRootKeys: new List<string>(){ "LORDATEC DENTAL\\VistaSoft", "AIR TECHNIQUES\\VisionX" }
        );
        /// <summary>
        /// Matched as substrings of running process names; an install needs at least one of them to
        /// be running.
        /// </summary>
        private static readonly List<string> ServiceProcessNames = new List<string>{"VistaSoft.ServerService", "VisionXServerService"};

        protected override void Run()
        {
            try
            {
                base.Run();

                // DoInstall is handed over as the callback the application calls when an operation
                // is chosen.
                _app = new InstallerApplication(Log, DoInstall, ProductInfo);

                // Compared as strings, so quiet mode means the engine variable is exactly "2".
                _uiModeQuiet = GetStringVariable("WixBundleUILevel") == 2.ToString();

                Log.Info(_uiModeQuiet ? "_uiModeQuiet is true" : "_uiModeQuiet is false");

                // The mutex name includes the bundle's provider key, so only runs of the same
                // bundle exclude each other; mutexCreated is false when the named mutex already
                // exists, and it is held until this using block ends.
                using (var mutex = new System.Threading.Mutex(true, "SingleInstance_" + GetStringVariable("WixBundleProviderKey"), out var mutexCreated))
                {
                    // Null when no registry root yields a usable rooted path.
                    string installDir = GetInstallDirFromImagingSoftware();

                    if (!string.IsNullOrEmpty(GetInstallDirFromImagingSoftware()))
                    {
                        // Logs are copied only when both the install folder and the data folder
                        // were found; for example, a data folder D:\Data gives
                        // D:\Data\DiagnosticLogs.
                        string dataDir = GetDataDirFromImagingSoftware();
                        if (!string.IsNullOrEmpty(dataDir))
                        {
                            _logTargetFolder = Path.Combine(dataDir, "DiagnosticLogs");
                        }
                    }

                    if (!CheckLaunchInstallerPreconditions(mutexCreated))
                    {
                        // A second instance shuts the application down and quits the engine with
                        // -2 without attaching any handlers.
                        _app.Shutdown(-2);
                        EngineQuit(-2);
                        return;
                    }

                    // Handlers must be attached before Engine.Detect, otherwise the detect
                    // callbacks that decide which UI to show would be missed.
                    DetectPackageComplete += OnDetectPackageComplete;
                    DetectRelatedBundle += OnDetectRelatedBundle;
                    DetectRelatedMsiPackage += BootstrapperBaseDetectRelatedMsiPackage;
                    DetectMsiFeature += BootstrapperBaseDetectMsiFeature;
                    PlanPackageBegin += OnPlanPackageBegin;
                    CachePackageBegin += OnCachePackageBegin;
                    PlanComplete += OnPlanComplete;
                    ExecuteProgress += OnExecuteProgress;
                    ExecuteMsiMessage += OnExecuteMsiMessage;
                    ExecutePackageComplete += OnExecutePackageComplete;
                    ExecuteComplete += OnExecuteComplete;
                    ApplyComplete += OnApplyComplete;
                    Shutdown += OnShutdown;
                    Error += OnError;

                    // Throws when the executable name cannot be read; the catch below then treats
                    // it as a fatal error.
                    SetupUninstallerVariables();

                    Engine.Detect();

                    // CheckInstallPreconditions reads INSTALLDIR back and refuses Install when it
                    // is empty.
                    SetStringVariable("INSTALLDIR", installDir, false);

                    SetStringVariable("DATADIR", GetDataDirFromImagingSoftware(), false);

                    // Blocks until the installer UI closes; planning, applying and the
                    // apply-complete handling happen inside this call.
                    _app.Run();

                    // Logs are copied after a successful run, after any non-install action, or
                    // whenever no restart is pending. For example, a failed install (_exitCode -1,
                    // action Install) skips the copy here, while a failed uninstall still copies.
                    if (_restartRequired == ApplyRestart.None && (_exitCode == 0 || Command.Action != LaunchAction.Install))
                    {
                        CopyLogs();
                    }
                    
                    EngineQuit(_restartRequired != ApplyRestart.None ? 3010 : _exitCode);
                }
            }
            catch (Exception ex)
            {
                // Any exception from setup, detection or the UI loop ends here and quits the
                // engine with -1.
                Log.Error($"Fatal installation error: {ex}");

                if (!_uiModeQuiet && !_engineQuitRequested) 
                {
                    _app.ShowAsyncErrorDialog(Translator.Nls["Fatal error"], Translator.Nls["Fatal error during installation:\n{0}", ex]);
                }

                Console.WriteLine(ex);
                // Logs are also copied on a fatal error, but only when a log folder was found.
                CopyLogs();
                _app.Shutdown(-1);
                EngineQuit(-1);
            }
        }

        private void OnCachePackageBegin(object sender, CachePackageBeginEventArgs e)
        {
            Log.Info($"Caching {e.PackageId} ...");
        }

        /// <summary>
        /// Copies the bundle log and then the package log into _logTargetFolder, overwriting files
        /// of the same name. A null bundle log name returns before the package log is looked at.
        /// Any failure is only reported in a message box, and only outside quiet mode, so a copy
        /// error never changes the exit code.
        /// </summary>
        private void CopyLogs()
        {
            try
            {
                if (string.IsNullOrEmpty(_logTargetFolder))
                {
                    return;
                }

                if (!Directory.Exists(_logTargetFolder))
                {
                    Directory.CreateDirectory(_logTargetFolder);
                }

                string logfileName = Path.GetFileName(_bundleLog);

                if (logfileName == null)
                {
                    return;
                }

                string destinationFileName = Path.Combine(_logTargetFolder, logfileName);

                // A name can exist while the file itself is gone, so existence is checked before
                // each copy.
                if (!string.IsNullOrEmpty(_bundleLog) && File.Exists(_bundleLog))
                {
                    File.Copy(_bundleLog, destinationFileName, true);
                }

                logfileName = Path.GetFileName(_vistaSoftBundleLog);

                if (logfileName == null)
                {
                    return;
                }

                destinationFileName = Path.Combine(_logTargetFolder, logfileName);

                if (!string.IsNullOrEmpty(_vistaSoftBundleLog) && File.Exists(_vistaSoftBundleLog))
                {
                    File.Copy(_vistaSoftBundleLog, destinationFileName, true);
                }
            }
            catch (Exception e)
            {
                if (!_uiModeQuiet)
                {
                    MessageBox.Show("Exception occured on copy log files.\n\n" + e.Message, "Could not copy log files.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// The process that created the mutex proceeds; any later instance reports the conflict
        /// unless quiet and returns false.
        /// </summary>
        private bool CheckLaunchInstallerPreconditions(bool mutexCreated)
        {
            if (mutexCreated)
            {
                return true;
            }

            if (!_uiModeQuiet)
            {
                _app.ShowAsyncErrorDialog(Translator.Nls["Error"],
                    Translator.Nls["An other installer instance is running. This instance is exiting."]);
            }

            Log.Error("Installer already running");
            return false;
        }

        /// <summary>
        /// Publishes where the cached bundle executable is expected. For example, a run started as
        /// setup.exe gives UNINSTALLER_EXE = &lt;CommonApplicationData&gt;\Package
        /// Cache\&lt;provider key&gt;\setup.exe and UNINSTALLER_PATH = that folder.
        /// </summary>
        private void SetupUninstallerVariables()
        {
            var uninstallerExe = InstallerExecutableName();

            if (string.IsNullOrEmpty(uninstallerExe))
                throw new InvalidOperationException("Could not get name of installer executable");

            var uninstallerPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Package Cache",
                GetStringVariable("WixBundleProviderKey"));

            var uninstaller = Path.Combine(uninstallerPath, uninstallerExe);

            // formatted: false stores the paths literally instead of letting the engine expand
            // them as formatted strings.
            SetStringVariable("UNINSTALLER_PATH", Path.GetDirectoryName(uninstaller), formatted: false);
            SetStringVariable("UNINSTALLER_EXE", uninstaller, formatted: false);
        }

        private static string InstallerExecutableName()
        {
            // Uses only the file name of argv[0], so the folder the installer was started from is
            // ignored.
            return Path.GetFileName(Environment.GetCommandLineArgs()[0]);
        }

        /// <summary>
        /// Called by the application once an operation is chosen; Engine.Plan then raises
        /// OnPlanPackageBegin for each package and finally OnPlanComplete, which applies.
        /// </summary>
        private void DoInstall(InstallOperation operation)
        {
            Log.Info("BundleVersion: "+GetStringVariable("WixBundleVersion"));

            Log.Info($"Operation: {operation}");

            Log.Info($"WixBundleUILevel: {GetStringVariable("WixBundleUILevel")}");

            switch (operation)
            {
                case InstallOperation.Install:
                    // Only a fresh install is checked; a failure quits with -1 and never plans.
                    if (!CheckInstallPreconditions())
                    {
                        _exitCode = -1;
                        EngineQuit(-1);
                        return;
                    }
                    _plannedAction = LaunchAction.Install;
                    Engine.Plan(LaunchAction.Install);
                    break;

                case InstallOperation.Repair:
                    _plannedAction = LaunchAction.Repair;
                    Engine.Plan(LaunchAction.Repair);
                    break;

                case InstallOperation.Uninstall:
                    _plannedAction = LaunchAction.Uninstall;
                    Engine.Plan(LaunchAction.Uninstall);
                    break;

                case InstallOperation.Modify:
                    _plannedAction = LaunchAction.Modify;
                    Engine.Plan(LaunchAction.Modify);
                    break;

                case InstallOperation.Update:
                    // An update is planned as a plain install of the newer package.
                    _plannedAction = LaunchAction.Install;
                    Engine.Plan(LaunchAction.Install);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(operation), operation, null);
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, showing an information
        /// dialog unless quiet and logging the reason. The order is: INSTALLDIR set, install folder
        /// empty, enough free space, and a server service process running.
        /// </summary>
        private bool CheckInstallPreconditions()
        {
            string installDir = string.Empty;

            if (Engine.ContainsVariable("INSTALLDIR"))
            {
                installDir = GetStringVariable("INSTALLDIR");
            }

            if (string.IsNullOrEmpty(installDir))
            {
                if (!_uiModeQuiet)
                {
                    _app.ShowAsyncInfoDialog(Translator.Nls["Information"],
                        Translator.Nls["No imaging software installation found."]);
                }

                Log.Error("No imaging software installation found.");
                return false;
            }

            // Utils.IsEmpty must report the folder as empty, so an existing, populated install
            // folder blocks the install.
            if (!Utils.IsEmpty(installDir))
            {
                if (!_uiModeQuiet)
                {
                    _app.ShowAsyncInfoDialog(Translator.Nls["Information"],
                        Translator.Nls["Install directory <{0}> is not empty.", installDir]);
                }

                Log.Error($"Install directory <{installDir}> is not empty. Please clear the directory and start setup again.");
                return false;
            }
            

            // 1000 * 1024 * 1024 = 1,048,576,000 bytes, the figure the dialog calls 1 GB.
            if (!Utils.HasSufficientDiskSpace(installDir, 1000 * 1024 * 1024))
            {
                if (!_uiModeQuiet)
                {
                    _app.ShowAsyncInfoDialog(Translator.Nls["Information"],
                        Translator.Nls["Not enough storage space available. {0} requires at least 1 GB of free storage space. \n Install directory: {1}", ProductInfo.AgentDisplayName, installDir]);
                }

                Log.Error($"Not enough storage space for <{installDir}> available.");
                return false;
            }
            

            // Any stops at the first listed name that matches a running process.
            var serverProcessExists = ServiceProcessNames.Where(IsRunning).Any();

            if (!serverProcessExists)
            {
                if (!_uiModeQuiet)
                {
                    _app.ShowAsyncInfoDialog(Translator.Nls["Information"],
                        Translator.Nls["No running ServerService was found."]);
                }

                Log.Error("No running ServerService was found.");
                return false;
            }
            

            return true;
        }

        public static bool IsRunning(string name)
        {
            // Scans every process on each call and matches with string.Contains, which is
            // case-sensitive, so any process whose name contains the given text counts.
            return GetProcesses().Any(p => p.ProcessName.Contains(name));
        }

        private void BootstrapperBaseDetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
        {
            Log.Info($"Feature {e.FeatureId} from Package {e.PackageId} detected in state {e.State}");
        }
        
        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            // During remove-on-update the old bundle runs without its UI, so its progress is not
            // forwarded.
            if (_isRemoveOnUpdate)
            {
                return;
            }

            _app.UpdateProgress(e.PackageId, e.ProgressPercentage, e.OverallPercentage);
        }

        private void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            // Messages from other packages are dropped without being logged.
            if (e.PackageId != ProductInfo.PackageId)
            {
                return;
            }

            switch (e.MessageType)
            {
                case InstallMessage.ActionStart:
                    Log.Info("Received action start message: " + e.Message + "\nData: " + string.Join(" | ", e.Data));
                    break;
                case InstallMessage.ActionData:
                    Log.Info("Received action data message: " + e.Message + "\nData: " + string.Join(" | ", e.Data));

                    if (_isRemoveOnUpdate)
                    {
                        break;
                    }

                    // Only these two ActionData texts change the application's deployment state;
                    // any other text is only logged.
                    switch (e.Message)
                    {
                        case "DeploymentStarted":
                            _app.OnDeploymentMessage(running: true);
                            break;
                        case "DeploymentCompleted":
                            _app.OnDeploymentMessage(running: false);
                            break;
                    }

                    break;
                default:
                    Log.Info($"Received MSI {e.MessageType} message: {e.Message}");
                    break;
            }
        }

        /// <summary>
        /// With a pending restart, the application is asked to confirm it and the log paths are
        /// never read. Without one, the log paths are captured for CopyLogs and the application is
        /// told the result.
        /// </summary>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            Log.Info($"OnApplyComplete with status 0x{e.Status:X8}");

            if (e.Restart != ApplyRestart.None)
            {
                _app.ConfirmRestart();

                _restartRequired = e.Restart;
            }
            else
            {
                Log.Info("Entering Jobs to do on OnInstallationComplete.");

                _bundleLog = GetStringVariable("WixBundleLog");
                Log.Info("WixBundleLog: " + _bundleLog);

                // The per-package log variable may not exist, so it is read only when the engine
                // has it.
                if (Engine.ContainsVariable($"WixBundleLog_{ProductInfo.PackageId}"))
                {
                    _vistaSoftBundleLog = GetStringVariable($"WixBundleLog_{ProductInfo.PackageId}");
                    Log.Info("VistaSoftBundleLog: " + _vistaSoftBundleLog);
                }

                Log.Info($"Executing OnInstallationComplete with planned action '{_plannedAction}' and status '{e.Status}'");
                _app.OnInstallationComplete(e.Status, _plannedAction);
                Log.Info("OnInstallationComplete was executed.");
            }
        }

        private void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            Log.Info($"OnExecutePackageComplete for {e.PackageId} with status {e.Status}. Restart: {e.Restart}");
        }

        private void OnExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
            Log.Info($"OnExecuteComplete with status {e.Status}");

            // Any nonzero execute status marks the run as failed with exit code -1, which later
            // keeps Run from copying logs after an install.
            if (e.Status != 0)
            {
                Log.Error("Could not install "+ ProductInfo.Name + ". The log files are in your %TEMP% directory.");

                if (!_uiModeQuiet)
                {
                    _app.ShowErrorDialog(Translator.Nls["Installation failed"],
                        Translator.Nls["Could not install {0}. The log files are in your %TEMP% directory.", ProductInfo.Name]);
                }

                _exitCode = -1;
            }
        }

        /// <summary>
        /// Only Upgrade relations matter. If both versions parse and this bundle is older and was
        /// launched with an Upgrade relation, it marks itself for removal. If this bundle is older
        /// but was started directly, it returns early as a downgrade attempt. In every other case,
        /// including a version that fails to parse, it is treated as an update. Example: running
        /// 2.1.0 with related 2.0.0 sets only _isUpdateFromPreviousVersion; running 2.0.0 launched
        /// by a related 2.1.0 sets both flags.
        /// </summary>
        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            Log.Info($"Detected Related {e.RelationType} Bundle {e.ProductCode} at version {e.Version}");

            var runningBundleVersion = GetStringVariable("WixBundleVersion");
            Log.Info("The bundle version of this running Bundle is " + runningBundleVersion);
            Log.Info($"The specified relation type, if this was run from related bundle is: {Command.Relation}");

            if (e.RelationType != RelationType.Upgrade)
            {
                return; // only continue, if it was an upgrade of a detected bundle product code
            }

            if (Version.TryParse(runningBundleVersion, out var myVersion) && Version.TryParse(e.Version, out var otherVersion))
            {
                if (myVersion < otherVersion)
                {
                    Log.Info($"Detected version {otherVersion} is newer than current running bundle version {myVersion}.");

                    if (Command.Relation == RelationType.Upgrade)
                    {
                        Log.Info($"Since we were triggered from the related bundle, we are in a upgrade szenario and need to uninstall the current running bundle version {myVersion}!");
                        Log.Info("_isRemoveOnUpdate = true!");
                        _isRemoveOnUpdate = true;
                    }
                    else
                    {
                        Log.Info("Since we were not triggerd from a related bundle we are not in a upgrade szenario and are trying a Downgrade!");
                        return;
                    }
                }
            }


            Log.Info("_isUpdateFromPreviousVersion = true!");
            _isUpdateFromPreviousVersion = true;
        }


        private void BootstrapperBaseDetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            Log.Info($"Detected Related MSI Package {e.ProductCode} ({e.PackageId}) at version {e.Version} which is a {e.Operation}");
        }
        
        /// <summary>
        /// A negative status is a failed plan: the exit code becomes -1 and the application is told
        /// the run finished without applying. Otherwise apply starts with the UI window as its
        /// parent.
        /// </summary>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status < 0)
            {
                Log.Error($"Planning failed with status 0x{e.Status:X8}");

                if (!_uiModeQuiet)
                {
                    _app.ShowErrorDialog(Translator.Nls["Installation failed"],
                        Translator.Nls["Could not install {0}. The log files are in your %TEMP% directory.", ProductInfo.Name]);
                }

                _exitCode = -1;
                _app.OnInstallationComplete(e.Status, _plannedAction);
                return;
            }

            Engine.Apply(_app.HwndUi);
        }

        private void OnPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            Log.Info("Planned Action " + _plannedAction.ToString());

            // After a reboot, packages before the forced-restart package keep state None; that
            // package and every one after it are planned normally.
            if (_skipRebootPackages)
            {
                if (e.PackageId == GetStringVariable("WixBundleForcedRestartPackage"))
                {
                    _skipRebootPackages = false;
                }
                else
                {
                    Log.Info("Skipping package '" + e.PackageId + "' after restart because it was applied before the restart.");
                    e.State = RequestState.None;
                    return;
                }
            }

            // Each package gets the same request state from the planned action, so Modify requests
            // Present for all packages and sets IS_MODIFY to "1" once per package.
            switch (_plannedAction)
            {
                case LaunchAction.Uninstall:
                    e.State = RequestState.Absent;
                    break;

                case LaunchAction.Install:
                    e.State = RequestState.Present;
                    break;

                case LaunchAction.Modify:
                    SetStringVariable("IS_MODIFY", "1", false);
                    e.State = RequestState.Present;
                    break;

                case LaunchAction.Repair:
                    e.State = RequestState.Repair;
                    break;

                case LaunchAction.Unknown:
                case LaunchAction.Help:
                case LaunchAction.Layout:
                case LaunchAction.Cache:
                case LaunchAction.UpdateReplace:
                case LaunchAction.UpdateReplaceEmbedded:
                    throw new NotSupportedException();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnShutdown(object sender, ShutdownEventArgs e)
        {
            if (_restartRequired != ApplyRestart.None)
            {
                // The restart recorded in OnApplyComplete is carried out when the engine shuts
                // down.
                e.Action = BOOTSTRAPPER_SHUTDOWN_ACTION.Restart;
            }
        }

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            Log.Info($"OnDetectPackageComplete {e.PackageId} - {e.State} ");

            // Only the main package decides the flow; detection results for other packages are
            // just logged.
            if (e.PackageId != ProductInfo.PackageId)
            {
                return;
            }

            switch (e.State)
            {
                case PackageState.Obsolete:
                    // Obsolete means a newer version is installed. A bundle being removed by its
                    // successor plans an uninstall without UI; otherwise the downgrade is refused.
                    if (_isRemoveOnUpdate)
                    {
                        Log.Info($"Detected obsolete for {e.PackageId} package plan uninstall");
                        _plannedAction = LaunchAction.Uninstall;
                        Engine.Plan(LaunchAction.Uninstall);
                    }
                    else
                    {
                        Log.Error("A newer version is already installed. Downgrades are not supported.");
                        var bundleName = GetStringVariable("WixBundleName");
                        if (!_uiModeQuiet) 
                        {
                            _app.ShowAsyncErrorDialog(Translator.Nls["Downgrade of {0}", bundleName],
                                Translator.Nls["A newer version of {0} is already installed. Downgrades are not supported.", bundleName]);
                        }

                        // Quits with exit code 0, so a refused downgrade still returns success.
                        EngineQuit(0);
                    }
                    break;

                case PackageState.Absent:
                    // Resuming after a reboot skips the UI choice: the UI opens as already started
                    // and an install is planned, which skips the packages already applied.
                    if (Command.Resume == ResumeType.RebootPending)
                    {
                        ShowUi(GetOperation(false), started: true);
                        _skipRebootPackages = true;
                        _plannedAction = LaunchAction.Install;
                        Engine.Plan(LaunchAction.Install);
                    }
                    else
                    {
                        if (_isUpdateFromPreviousVersion)
                        {
                            InstallOperation operation = GetOperation(alreadyInstalled: true, isUpdateFromPreviousVersion: true);
                            ShowUi(operation, started: false);
                        }
                        else
                        {
                            ShowUi(GetOperation(false), started: false);
                        }
                    }
                    break;

                case PackageState.Present:
                    ShowUi(GetOperation(true), started: false);
                    break;
            }
        }

        /// <summary>
        /// Maps the command line action to a UI operation. An install over an existing product
        /// becomes Modify, or Update when the caller says it is an update.
        /// </summary>
        private InstallOperation GetOperation(bool alreadyInstalled, bool isUpdateFromPreviousVersion = false)
        {

            // Only Install depends on the flags. For example, alreadyInstalled true with no update
            // gives Modify, both true gives Update, and alreadyInstalled false gives Install
            // whatever the second flag is.
            switch (Command.Action)
            {
                case LaunchAction.Install:
                    var operation = InstallOperation.Install;
                    if (alreadyInstalled && !isUpdateFromPreviousVersion)
                    {
                        operation = InstallOperation.Modify;
                    }
                    else if (alreadyInstalled)
                    {
                        operation = InstallOperation.Update;
                    }
                    return operation;
                case LaunchAction.Uninstall:
                    return InstallOperation.Uninstall;
                case LaunchAction.Modify:
                    return InstallOperation.Modify;
                case LaunchAction.Repair:
                    return InstallOperation.Repair;
                case LaunchAction.Unknown:
                case LaunchAction.Help:
                case LaunchAction.Layout:
                case LaunchAction.Cache:
                case LaunchAction.UpdateReplace:
                case LaunchAction.UpdateReplaceEmbedded:
                    throw new NotSupportedException();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ShowUi(InstallOperation operation, bool started)
        {
            Version version = Version.Parse(GetStringVariable("WixBundleVersion"));
            string formattedVersion = $"{version.Major}.{version.Minor}.{version.Build}";
            string uiLevel = GetStringVariable("WixBundleUILevel");

            if (_isRemoveOnUpdate)
            {
                _app.InstallWithoutUi(operation);
            }
            else
            {
                _app.ShowInstallerUi(installStarted: started, operation, formattedVersion, uiLevel);
            }
        }

        private void OnError(object sender, WixToolset.Mba.Core.ErrorEventArgs e)
        {
            Log.Error($"Received error: '{e.ErrorMessage}' from package '{e.PackageId}' (Type: '{e.ErrorType}')");

            // Elevation and apply errors only mark the run as failed, with no dialog; other errors
            // open a dialog unless quiet and leave the exit code unchanged.
            if (e.ErrorType == ErrorType.Elevate || e.ErrorType == ErrorType.Apply)
            {
                _exitCode = -1;
                return;
            }

            if (!_uiModeQuiet) 
            {
                _app.ShowErrorDialog(Translator.Nls["An error occurred"], Translator.Nls["The installation received an unexpected error:\n{0}", e.ErrorMessage]);
            }
        }

        private string GetInstallDirFromImagingSoftware()
        {
            Log.Info("Try get registry value for the installation directory from the imaging software");
            return GetRegValueFromImagingSoftware("Location");
        }

        private string GetDataDirFromImagingSoftware()
        {
            Log.Info("Try get registry value for the data directory from the imaging software");
            return GetRegValueFromImagingSoftware("DataDirectory");
        }

        /// <summary>
        /// Tries each registry root in order under HKLM in the 64-bit view and returns the result
        /// from the first root whose value is a rooted path. The result is the parent of the
        /// value's directory, with the product name appended. Example: C:\Apps\Imaging\bin\app.exe
        /// becomes C:\Apps\Imaging\&lt;Name&gt;, and C:\Apps\Imaging\ with a trailing separator
        /// becomes C:\Apps\&lt;Name&gt;. It returns null when no root qualifies.
        /// </summary>
        private string GetRegValueFromImagingSoftware(string regKeyName)
        {
            const RegistryHive hive = RegistryHive.LocalMachine;
            const RegistryView view = RegistryView.Registry64;
            foreach (var regRoot in ProductInfo.ImagingSoftwareRegistryRootKeys)
            {
                // The base key is opened and disposed again for each root.
                using (var hklm = RegistryKey.OpenBaseKey(hive, view))
                {
                    using (var productRegistry = hklm.OpenSubKey($@"SOFTWARE\{regRoot}"))
                    {
                        if (productRegistry == null)
                        {
                            Log.Info("Cloud not open registry " + regRoot);
                            continue;
                        }

                        var registryValue = productRegistry.GetValue(regKeyName);
                        if (registryValue == null)
                        {
                            Log.Info($"Key not found '{regKeyName}'");
                            continue;
                        }
                        Log.Info($"Get value from RegKey '{regKeyName}' : '{registryValue}'");

                        // Relative or non-path values are skipped so the next root can be tried.
                        if (!Path.IsPathRooted(registryValue.ToString()))
                        {
                            Log.Info($"Retrieved value is not a valid path '{registryValue}'");
                            continue;
                        }

                        string location = Directory.GetParent(Path.GetDirectoryName(registryValue.ToString()) ?? string.Empty)?.FullName;
                        Log.Info($"Retrieved value:'{location}'");
                        if (location != null) return Path.Combine(location, ProductInfo.Name).TrimEndPathSeparator();
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// The flag is set before Engine.Quit, so an exception raised afterwards does not also
        /// produce a fatal-error dialog.
        /// </summary>
        private void EngineQuit(int exitCode) 
        {
            _engineQuitRequested = true;
            Engine.Quit(exitCode);
        }
    }
}
