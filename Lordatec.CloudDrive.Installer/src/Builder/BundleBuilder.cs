/*
 * Builds the installer in two stages with WixSharp. BuildMainPackage first compiles a per-machine
 * x64 MSI from the published files under libs\publish, with shortcuts and a chain of custom
 * actions that register, start, stop and remove the agent Windows service. Build then wraps that
 * MSI in a signed bootstrapper bundle that runs the managed bootstrapper UI and installs the .NET
 * prerequisites first. The MSI and the bundle share the same fixed version and the same signing
 * settings. In the AddActions list, every action except the first uses Step.PreviousAction. Each
 * one is therefore sequenced right after the entry before it, so the list order is the execution
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Lordatec.Installer.Builder;
using Lordatec.CloudDrive.Installer.Bootstrapper;
using Lordatec.CloudDrive.Installer.Builder.CustomActions;
using WixSharp;
using WixSharp.Bootstrapper;
using WixSharp.CommonTasks;
using File = System.IO.File;
using Task = System.Threading.Tasks.Task;
using Utils = Lordatec.Installer.Utils;
using WixToolset.Mba.Core;

namespace Lordatec.CloudDrive.Installer.Builder
{
   public sealed class BundleBuilder
   {
      /// <summary>
      /// All paths derive from the location of the bootstrapper assembly. For an assembly at
      /// C:\w\a\b\c\x.dll, the root is C:\w, and the libs path resolves to C:\libs. Installer
      /// assets, published files and build outputs are all read from or written under that libs
      /// folder.
      /// </summary>
      public BundleBuilder(ProductInfo productInfo)
      {
         _productInfo = productInfo;
         _assemblyLocation = ProductAssembly.Location;
         _wsRootPath = Path.GetFullPath(Path.Combine(Path.GetFullPath(Path.GetDirectoryName(_assemblyLocation) ?? throw new InvalidOperationException()),
            "..", "..", ".."));
         _version = GetVersion();
         _libsPath = Path.Combine(_wsRootPath, "..", "libs");
         _logoPath = Path.Combine(_wsRootPath, "Logo", _productInfo.InstallerName + ".ico");
         _version = GetVersion();
      }

      /// <summary>
      /// WiX tool and extension versions must be pinned before any project or bundle is built. The
      /// catch logs the exception and rethrows it, so a failed build still fails the calling
      /// process.
      /// </summary>
      public void Build()
      {
         try
         {
            CommonTasks.WixTools.SetWixVersion(Environment.CurrentDirectory, "4.0.6");
            CommonTasks.WixTools.WixExtensionsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
            WixSharp.WixExtension.UI.PreferredVersion = "4.0.6";
            WixSharp.WixExtension.Util.PreferredVersion = "4.0.6";
            WixSharp.WixExtension.Bal.PreferredVersion = "4.0.6";
            WixSharp.WixExtension.NetFx.PreferredVersion = "4.0.6";

            // The SignTool setting and the DigitalSignature blocks below work together. Signing
            // runs through this external tool, and the arguments from _azureSignToolArguments pick
            // the certificate by its name.
            CommonTasks.WixTools.SignTool = "AzureSignTool.exe";

            // Main package
            MsiPackage mainPackage = BuildMainPackage();

            // Bundle
            var bundle = new Bundle(_productInfo.Name, mainPackage)
            {
               Version = _version,
               UpgradeCode = _productInfo.UpgradeCode,
               Tag = _productInfo.InstallerName + "-" + _version,
               Manufacturer = _productInfo.Manufacturer,
               Copyright = "© " + _productInfo.Manufacturer,
               Application = new ManagedBootstrapperApplication(_assemblyLocation, "BootstrapperCore.config", typeof(CloudDriveBootstrapper).Assembly.Location,
                  typeof(Utils).Assembly.Location)
               {
                  PrimaryPackageId = _productInfo.PackageId,
                  AppAssembly = _assemblyLocation,
               },
               Compressed = true,
               IconFile = _logoPath,
               Variables = new[]
               {
                  new Variable("UNINSTALLER_PATH", "none", false, true),
                  new Variable("UNINSTALLER_EXE", "none", false, true)
               }
            };

            // The runtime installers are taken from libs\installer_assets and chained before the
            // main MSI. Each one is skipped when its Assets detect condition finds the runtime
            // already present.
            var libsPath = Path.Combine(_libsPath, "installer_assets");

            // AddPrerequisites
            PrerequisitePackages.InsertPrerequisitePackages(bundle, new AssetRepository(libsPath, null), new Asset[]
            {
               Assets.WindowsDesktopRuntimeX64, Assets.AspnetRuntimeX64
            });

            bundle.DigitalSignature = new DigitalSignatureBootstrapper
            {
               HashAlgorithm = HashAlgorithmType.sha256,
               TimeUrl = new Uri("http://timestamp.digicert.com/"),
               CertificateStore = StoreType.authroot,
               OutputLevel = SignOutputLevel.none,
               OptionalArguments = _azureSignToolArguments
            };

            // The bundle's output is the InstallerName-Installer.exe file next to the MSI in the
            // libs folder. Build returns the actual path, which is printed.
            string fileName = _productInfo.InstallerName + "-Installer.exe";
            string bundlePath = bundle.Build(Path.GetFullPath(Path.Combine(_libsPath, fileName)));
            Console.Write("Path to bundle: " + bundlePath);
         }
         catch (Exception e)
         {
            Console.WriteLine(e);
            throw;
         }
      }
      
      private static Assembly ProductAssembly => typeof(CloudDriveBootstrapper).Assembly;

      /// <summary>
      /// ControlPanelInfo, upgrade codes and the version come from ProductInfo and GetVersion.
      /// MajorUpgrade removes an older installed version after InstallInitialize and stops with the
      /// given message when a newer one is present. The returned MsiPackage's Id must equal
      /// PrimaryPackageId in Build so that the bootstrapper UI targets this package.
      /// </summary>
      private MsiPackage BuildMainPackage()
      {
         var project = new ManagedProject(_productInfo.Name)
         {
            GUID = _productInfo.PackageUid,
            Version = _version,
            ControlPanelInfo =
            {
               Manufacturer = _productInfo.Manufacturer,
               ProductIcon = _logoPath,
               InstallLocation = "[INSTALLDIR]"
            },
            Platform = Platform.x64,
            UpgradeCode = _productInfo.PackageUpgradeCode,
            Scope = InstallScope.perMachine,
            Description = _productInfo.Name,
            MajorUpgrade = new MajorUpgrade()
            {
               Schedule = UpgradeSchedule.afterInstallInitialize,
               DowngradeErrorMessage = "A later version of [ProductName] is already installed. Setup will now exit"
            },
            DefaultRefAssemblies = new List<string>
            {
               typeof(IBootstrapperApplication).Assembly.Location,
               typeof(Utils).Assembly.Location,
               ProductAssembly.Location
            },
            SignAllFiles = false
         };

         // Folder structure
         var installDir = new InstallDir(new Id("INSTALLDIR"), "[INSTALLDIR]");
         // The bracketed directory reference resolves to the binaries folder when the action runs,
         // so the service path points at the installed agent executable.
         string agentExecutableFilename = @"[INSTALLDIR.binaries]" + _productInfo.AgentExecutableName;
         string trayExecutableFilename = @"[INSTALLDIR.binaries]Lordatec.CloudDrive.Agent.Tray.exe";

         // Every published file passes through FilterBuildArtifacts, so test assemblies, symbols,
         // documentation and translation sources stay out of the package.
         installDir.AddDirs(
            new Dir(new Id("INSTALLDIR.binaries"), "binaries",
               new Files(Path.Combine(_libsPath, "publish", "*.*"), FilterBuildArtifacts)
            )
         );
         // The uninstall shortcut runs whatever UNINSTALLER_EXE holds with /uninstall. The bundle
         // declares this variable with the default "none", and GetDefaultProperties passes it into
         // the MSI.
         installDir.AddExeShortcut(new ExeFileShortcut("Uninstall", "[UNINSTALLER_EXE]", "/uninstall")
         {
            WorkingDirectory = "CommonAppDataFolder"
         });

         // A shortcut placed in the Startup folder starts the tray application at user logon, with
         // the binaries folder as its working directory.
         var startMenuFolder = new Dir("[StartupFolder]");
         startMenuFolder.AddExeShortcut(new ExeFileShortcut(_productInfo.AgentDisplayName + " Tray", trayExecutableFilename, "")
         {
            WorkingDirectory = "INSTALLDIR.binaries"
         });


         // Component build and registration
         project.AddDirs(
            installDir,
            startMenuFolder
         );

         // Custom actions
         project.AddActions(
            CreateAgentAction(Step.InstallExecute, agentExecutableFilename, Execute.deferred, Condition.NOT_BeingRemoved),
            SetAgentDescriptionAction(Execute.deferred, Condition.NOT_BeingRemoved),
            BuildCertificateAction(Execute.deferred, Condition.NOT_BeingRemoved),
            StartAgentAction(Execute.deferred, Condition.NOT_BeingRemoved),
            StartTrayApplicationAfterInstallAction(),
            BuildCertificateAction(Execute.rollback, Condition.BeingUninstalled),
            SetAgentDescriptionAction(Execute.rollback, Condition.BeingUninstalled),
            CreateAgentAction(Step.PreviousAction, agentExecutableFilename, Execute.rollback, Condition.BeingUninstalled),
            DeleteAgentAction(Execute.deferred, Condition.BeingUninstalled),
            DeleteFoldersOnUninstallAction(),
            StartTrayApplicationAfterRollbackAction(Step.InstallInitialize),
            StartAgentAction(Execute.rollback, Condition.Installed),
            StopAgentAction(),
            StopTrayAction()
         );

         // Signing uses the same settings as the bundle. Because SignAllFiles is false, only the
         // MSI itself is signed, not each payload file.
         project.DigitalSignature = new DigitalSignature
         {
            HashAlgorithm = HashAlgorithmType.sha256,
            TimeUrl = new Uri("http://timestamp.digicert.com/"),
            CertificateStore = StoreType.authroot,
            OutputLevel = SignOutputLevel.none,
            OptionalArguments = _azureSignToolArguments
         };
         
         string fileName = _productInfo.InstallerName + "-Installer.msi";
         string buildMsi = project.BuildMsi(Path.Combine(_libsPath, fileName));
         Console.Write("Path to msi: " + buildMsi);
         // DisplayInternalUI is false, so only the bootstrapper's own pages are shown.
         // MsiProperties forwards the default property set from the bundle into the MSI.
         return new MsiPackage(buildMsi)
         {
            Id = _productInfo.PackageId,
            DisplayInternalUI = false,
            MsiProperties = GetMsiProperties()
         };
      }

      /// <summary>
      /// This action is deferred and runs after the entry before it in the list. With
      /// Return.ignore, a failure to start the tray does not stop the install.
      /// </summary>
      private static ElevatedManagedAction StartTrayApplicationAfterInstallAction()
      {
         return new ElevatedManagedAction(OnInstall.StartTrayApplicationAfterInstall, Return.ignore, When.After, Step.PreviousAction,
            Condition.NOT_BeingRemoved)
         {
            ActionAssembly = typeof(OnInstall).Assembly.Location,
            UsesProperties = GetDeferredActionProperties(),
            Execute = Execute.deferred
         };
      }

      /// <summary>
      /// This is a rollback action. It runs only when a later step fails, and then only if the
      /// product was already installed, so the tray of the previous version is started again.
      /// </summary>
      private static ElevatedManagedAction StartTrayApplicationAfterRollbackAction(Step step)
      {
         return new ElevatedManagedAction(OnInstall.StartTrayApplicationAfterRollback, Return.ignore, When.After, step, Condition.Installed)
         {
            ActionAssembly = typeof(OnInstall).Assembly.Location,
            UsesProperties = GetDeferredActionProperties(),
            Execute = Execute.rollback
         };
      }

      /// <summary>
      /// With Return.check, a failure to stop the tray process aborts the transaction, because
      /// files in use could otherwise block removal or replacement.
      /// </summary>
      private static ElevatedManagedAction StopTrayAction()
      {
         return new ElevatedManagedAction(OnInstall.StopTrayProcess, Return.check, When.After, Step.PreviousAction, Condition.Installed)
         {
            ActionAssembly = typeof(OnInstall).Assembly.Location,
            UsesProperties = GetDeferredActionProperties(),
            Execute = Execute.deferred
         };
      }

      private static ElevatedManagedAction DeleteFoldersOnUninstallAction()
      {
         return new ElevatedManagedAction(OnUninstall.DeleteFoldersOnUninstall, Return.ignore, When.After, Step.PreviousAction,
            Condition.BeingUninstalled)
         {
            ActionAssembly = typeof(OnUninstall).Assembly.Location,
            UsesProperties = GetDeferredActionProperties(),
            Execute = Execute.deferred
         };
      }

      private static ElevatedManagedAction BuildCertificateAction(Execute execute, Condition condition)
      {
         return new ElevatedManagedAction(OnInstall.BuildCertificate, Return.ignore, When.After, Step.PreviousAction, condition)
         {
            ActionAssembly = typeof(OnInstall).Assembly.Location,
            UsesProperties = GetDeferredActionProperties(),
            Execute = execute
         };
      }

      /// <summary>
      /// Every sc.exe action runs deferred with Impersonate false, so it runs in the installer's
      /// elevated system context. Each one ignores its exit code, so a missing or already existing
      /// service does not fail the install.
      /// </summary>
      private WixQuietExecAction DeleteAgentAction(Execute execute, Condition condition)
      {
         return new WixQuietExecAction("sc.exe", $"delete \"{_productInfo.AgentServiceName}\"")
         {
            Return = Return.ignore,
            When = When.After,
            Step = Step.PreviousAction,
            Execute = execute,
            Impersonate = false,
            Condition = condition
         };
      }

      private WixQuietExecAction SetAgentDescriptionAction(Execute execute, Condition condition)
      {
         return new WixQuietExecAction("sc.exe", $"description \"{_productInfo.AgentServiceName}\" \"This background service creates encrypted backups in a cloud storage\"")
         {
            Return = Return.ignore,
            When = When.After,
            Step = Step.PreviousAction,
            Execute = execute,
            Impersonate = false,
            Condition = condition
         };
      }

      /// <summary>
      /// sc.exe expects a space after each "name=" token. The binpath is wrapped in escaped inner
      /// quotes so that an install path containing spaces stays one argument. The service is
      /// created with automatic start.
      /// </summary>
      private WixQuietExecAction CreateAgentAction(Step step, string agentExecutableFilename, Execute execute, Condition condition)
      {
         return new WixQuietExecAction("sc.exe", $"create \"{_productInfo.AgentServiceName}\" binpath= \"\\\"{agentExecutableFilename}\\\"\" DisplayName= \"{_productInfo.AgentDisplayName}\" start= auto")
         {
            Return = Return.ignore,
            When = When.After,
            Step = step,
            Execute = execute,
            Impersonate = false,
            Condition = condition
         };
      }

      private WixQuietExecAction StartAgentAction(Execute execute, Condition condition)
      {
         return new WixQuietExecAction("sc.exe", $"start \"{_productInfo.AgentServiceName}\"")
         {
            Return = Return.ignore,
            When = When.After,
            Step = Step.PreviousAction,
            Execute = execute,
            Impersonate = false,
            Condition = condition
         };
      }

      /// <summary>
      /// Like StopTrayAction, this uses Return.check, so the install aborts if the agent process
      /// cannot be stopped.
      /// </summary>
      private static ElevatedManagedAction StopAgentAction()
      {
         return new ElevatedManagedAction(OnInstall.StopAgentProcess, Return.check, When.After, Step.PreviousAction, Condition.Installed)
         {
            ActionAssembly = typeof(OnInstall).Assembly.Location,
            UsesProperties = GetDeferredActionProperties(),
            Execute = Execute.deferred
         };
      }

      /// <summary>
      /// This one fixed version is used for the MSI, the bundle and the bundle Tag, for example
      /// InstallerName-26.10.2.60588.
      /// </summary>
      private static Version GetVersion()
      {
         return new Version("26.10.2.60588");
      }

      /// <summary>
      /// The method returns true to include a file. Example: "Agent.pdb" matches the .pdb suffix
      /// and is dropped, and "Foo.IntegrationTests.dll" is dropped by the case-insensitive contains
      /// check.
      /// </summary>
      private static bool FilterBuildArtifacts(string name)
      {
         return !name.EndsWith(".Test.dll", StringComparison.CurrentCultureIgnoreCase) &&
                !name.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase) &&
                !name.EndsWith(".pdb", StringComparison.CurrentCultureIgnoreCase) &&
                !name.EndsWith(".svn", StringComparison.CurrentCultureIgnoreCase) &&
                !name.EndsWith(".xlf", StringComparison.CurrentCultureIgnoreCase) &&
                !name.ToLowerInvariant().Contains(".integrationtests.");
      }

      /// <summary>
      /// Deferred custom actions cannot read session properties directly. The listed names are
      /// therefore passed through UsesProperties, which adds REINSTALL and REMOVE to the defaults
      /// so the actions can tell repair and removal apart.
      /// </summary>
      private static string GetDeferredActionProperties()
      {
         return string.Join(";", GetDefaultProperties(), Utils.MakePropertyString("REINSTALL"), Utils.MakePropertyString("REMOVE"));
      }

      private static string GetMsiProperties()
      {
         return GetDefaultProperties();
      }

      /// <summary>
      /// The entries are joined with semicolons. The same list is used both for MSI properties and
      /// as the base of the deferred action properties.
      /// </summary>
      private static string GetDefaultProperties()
      {
         return string.Join(";", Utils.MakePropertyString("INSTALLDIR"), Utils.MakePropertyString("DATADIR"), Utils.MakePropertyString("UNINSTALLER_EXE"),
            Utils.MakePropertyString("UNINSTALLER_PATH"), Utils.MakePropertyString("FOUNDPREVIOUSVERSION"),
            Utils.MakePropertyString("Installed"), Utils.MakePropertyString("UPGRADINGPRODUCTCODE"), Utils.MakePropertyString("INSTALLDIR.binaries"));
      }

      /// <summary>
      /// The certificate name is read from the CODESIGNINGCERTIFICATENAME environment variable when
      /// the builder is created.
      /// </summary>
      private readonly string _azureSignToolArguments = $"-kvu \"https://codesigning-keyvault.example/\" -kvm -kvc \"{Environment.GetEnvironmentVariable("CODESIGNINGCERTIFICATENAME")}\" ";
      private readonly string _assemblyLocation;
      private static string _libsPath;
      private readonly string _logoPath;
      private readonly ProductInfo _productInfo;
      private readonly Version _version;
      private static string _wsRootPath;
   }
}
