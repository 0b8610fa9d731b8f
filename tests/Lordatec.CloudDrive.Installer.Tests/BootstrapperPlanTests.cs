/*
 * Builds the installer's bootstrapper against an ExampleEngine, sets its logger and UI by
 * reflection, and calls its non-public engine handlers by name to see what it plans. Each test
 * feeds the detect step a package state, and in one case a related newer bundle. Where the UI
 * shows an operation, the test starts it and reads the engine's planned action, exit code and
 * variables. A temporary folder with a running copy of sleep, named like the imaging software's
 * server service, provides what a fresh install checks for.
 */
using System.Diagnostics;
using System.Reflection;
using Lordatec.CloudDrive.Installer.Bootstrapper;
using Lordatec.Installer.Bootstrapper;
using WixToolset.Mba.Core;

namespace Lordatec.CloudDrive.Installer.Tests;

/// <summary>
/// The bootstrapper's decisions, from what the engine detects to what it plans. Its Run() needs Windows (registry,
/// WPF), so the tests set it up as Run() does and call its engine handlers directly.
/// </summary>
public class BootstrapperPlanTests
{
    /// <summary>
    /// The product constants the bootstrapper uses, so the package ids match.
    /// </summary>
    private static readonly ProductInfo Product = CloudDriveBootstrapper.ProductInfo;

    [Theory]
    [InlineData(LaunchAction.Install, PackageState.Absent, LaunchAction.Install, RequestState.Present)]
    [InlineData(LaunchAction.Install, PackageState.Present, LaunchAction.Modify, RequestState.Present)]
    [InlineData(LaunchAction.Uninstall, PackageState.Present, LaunchAction.Uninstall, RequestState.Absent)]
    public void The_operation_offered_for_the_detected_package_is_planned_when_the_user_goes_on(
        LaunchAction command, PackageState detected, LaunchAction planned, RequestState requested)
    {
        using var imagingSoftware = new ImagingSoftwareStandIn();
        var (engine, bootstrapper, app) = Start(command);
        // Names a folder inside the temporary directory that is never created, so the target holds
        // nothing.
        engine.Variables["INSTALLDIR"] = imagingSoftware.InstallDir;

        // Handle calls the private handler as the engine's event would, with a null sender.
        Handle(bootstrapper, "OnDetectPackageComplete", new DetectPackageCompleteEventArgs { PackageId = Product.PackageId, State = detected });
        // Starts the operation the UI shows, as a user going on would; ShownOperation must have
        // been set by the detect handler, or .Value throws.
        app.StartInstallation(app.ShownOperation!.Value);
        var package = new PlanPackageBeginEventArgs { PackageId = Product.PackageId };
        // The plan handler writes the requested state into these same args, read below.
        Handle(bootstrapper, "OnPlanPackageBegin", package);

        Assert.Equal(planned, engine.PlannedAction);
        Assert.Equal(requested, package.State);
        // IS_MODIFY is set only when the plan is Modify, the second case.
        Assert.Equal(planned == LaunchAction.Modify, engine.Variables.ContainsKey("IS_MODIFY"));
    }

    [Fact]
    public void A_fresh_install_is_refused_when_no_imaging_software_is_installed()
    {
        // No INSTALLDIR and no server process are set up here, so the install is refused.
        var (engine, bootstrapper, app) = Start(LaunchAction.Install);

        Handle(bootstrapper, "OnDetectPackageComplete", new DetectPackageCompleteEventArgs { PackageId = Product.PackageId, State = PackageState.Absent });
        app.StartInstallation(app.ShownOperation!.Value);

        // Refusal means nothing planned and an exit code of -1.
        Assert.Null(engine.PlannedAction);
        Assert.Equal(-1, engine.ExitCode);
    }

    [Theory]
    [InlineData(RelationType.None, null, 0)]
    [InlineData(RelationType.Upgrade, LaunchAction.Uninstall, null)]
    public void Over_a_newer_version_only_the_newer_bundle_may_start_this_one_and_then_it_removes_itself(
        RelationType startedBy, LaunchAction? planned, int? exitCode)
    {
        var (engine, bootstrapper, app) = Start(LaunchAction.Install, startedBy);

        Handle(bootstrapper, "OnDetectRelatedBundle", new DetectRelatedBundleEventArgs { RelationType = RelationType.Upgrade, ProductCode = "{B2F1A6C0-0000-4000-8000-000000000001}", Version = "27.1.0.1" });
        Handle(bootstrapper, "OnDetectPackageComplete", new DetectPackageCompleteEventArgs { PackageId = Product.PackageId, State = PackageState.Obsolete });

        // Started directly, the bootstrapper plans nothing and exits with 0; started by the
        // upgrading bundle, it plans Uninstall and sets no exit code. In both cases the UI shows
        // no operation.
        Assert.Equal(planned, engine.PlannedAction);
        Assert.Equal(exitCode, engine.ExitCode);
        Assert.Null(app.ShownOperation);
    }

    /// <summary>
    /// Only the action and the relation vary; Resume stays None.
    /// </summary>
    private sealed record Command(LaunchAction Action, RelationType Relation = RelationType.None, ResumeType Resume = ResumeType.None) : IBootstrapperCommand;

    /// <summary>The bootstrapper with its logger and UI, as its Run() sets them up.</summary>
    private static (ExampleEngine, CloudDriveBootstrapper, InstallerApplication) Start(LaunchAction action, RelationType relation = RelationType.None)
    {
        var engine = new ExampleEngine();
        engine.Variables["WixBundleVersion"] = "26.10.2.60588";
        engine.Variables["WixBundleUILevel"] = "4";
        engine.Variables["WixBundleName"] = Product.Name;
        var bootstrapper = new CloudDriveBootstrapper(engine, new Command(action, relation));
        // Log is a non-public property of CustomBootstrapper; it is set to log through the engine.
        typeof(CustomBootstrapper).GetProperty("Log", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(bootstrapper, new BurnEngineLogger(engine));
        // Binds the private DoInstall to this bootstrapper as the UI's start callback, so
        // StartInstallation calls back into it.
        var doInstall = (InstallerApplication.StartInstallationCallback)Delegate.CreateDelegate(typeof(InstallerApplication.StartInstallationCallback), bootstrapper, "DoInstall");
        var app = new InstallerApplication(null!, doInstall, Product);
        // The private _app field gives the handlers the UI in which they show the operation.
        typeof(CloudDriveBootstrapper).GetField("_app", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(bootstrapper, app);
        return (engine, bootstrapper, app);
    }

    /// <summary>
    /// A wrong handler name makes GetMethod return null and the null-forgiving access throw.
    /// </summary>
    private static void Handle(CloudDriveBootstrapper bootstrapper, string handler, EventArgs e) =>
        typeof(CloudDriveBootstrapper).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(bootstrapper, [null, e]);

    /// <summary>
    /// What a fresh install needs of the imaging software: an empty target folder and its server service running
    /// (here a copy of sleep under the service's process name).
    /// </summary>
    private sealed class ImagingSoftwareStandIn : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory().FullName;
        private readonly Process _server;

        public ImagingSoftwareStandIn()
        {
            // The copy takes the server service's executable name, so the process runs under that
            // name.
            var server = Path.Combine(_root, "VistaSoft.ServerService");
            File.Copy("/bin/sleep", server);
            File.SetUnixFileMode(server, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            // sleep 60 keeps it alive for a minute; Dispose kills it anyway.
            _server = Process.Start(server, "60");
        }

        public string InstallDir => Path.Combine(_root, Product.Name);

        public void Dispose()
        {
            // Killed and awaited before the folder holding its executable is deleted.
            _server.Kill();
            _server.WaitForExit();
            Directory.Delete(_root, true);
        }
    }
}
