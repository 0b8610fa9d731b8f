/*
 * Sets up and runs a web host that works as a Windows service and serves a Blazor Server UI over
 * HTTPS on the loopback address. Configuration comes first. A settings folder is then derived from
 * the VistaSoft options, and the log files, LiteDB database and Restic data all live in that
 * folder. Services are registered before Build. Hooks that need the built provider run after it,
 * and the middleware and endpoints are set up before RunAsync.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;
using Lordatec.CloudDrive.Agent.Common.VistaSoft;
using Lordatec.CloudDrive.Agent.Service.Application;
using Lordatec.CloudDrive.Agent.Service.AutoUpdate;
using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Integrity;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Agent.Service.LiteDb;
using Lordatec.CloudDrive.Agent.Service.Logging;
using Lordatec.CloudDrive.Agent.Service.Restore;
using Lordatec.CloudDrive.Agent.Service.Restic;
using Lordatec.CloudDrive.Agent.Service.Telemetry;
using Lordatec.CloudDrive.Agent.Service.TrayIpc;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Agent.Service.VistaSoft;
using Lordatec.CloudDrive.Agent.Service.WebClient;
using Lordatec.CloudDrive.Common.UnitOfWork;
using MediatR;
using MediatR.NotificationPublishers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;


namespace Lordatec.CloudDrive.Agent.Service
{
    public class Program
    {
        private static async Task Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);

            // Added after the default sources, so its keys override appsettings.json, environment
            // variables and command-line values.
            builder.Configuration.AddJsonFile("appsettings.local.json", optional: true, reloadOnChange: true);

            // Pages are looked up under /UI, which is where the /_Host fallback page below must
            // live.
            builder.Services.AddRazorPages(options => { options.RootDirectory = "/UI"; });
            builder.Services.AddServerSideBlazor();
            // The fixed application name makes every instance using it share one key-ring
            // isolation scope, so data protected by one instance can be read by another.
            var dataProtection = builder.Services.AddDataProtection()
                .SetApplicationName("VSCD");
            // DPAPI exists on Windows only; elsewhere the keys stay in the user's key folder.
            if (OperatingSystem.IsWindows())
                dataProtection.ProtectKeysWithDpapi(false);

            // AddVistaSoft hands back its options so that their DataPath can decide the settings
            // folder below.
            builder
                .AddVistaSoft(out var vistaSoftOptions)
                .AddLordatecId();

            // GetDirectoryName drops the last segment of the path. With DataPath
            // "C:\ProgramData\VistaSoft\Data" this gives "C:\ProgramData\VistaSoft\VistaSoft Cloud
            // Drive". Without DataPath, the "Dummy" segment is dropped and the result is
            // "<CommonApplicationData>\Lordatec\VistaSoft Cloud Drive".
            var settingsPath = Path.Combine(
                Path.GetDirectoryName(vistaSoftOptions.DataPath
                                      ?? Path.Combine(
                                          Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                          "Lordatec", "Dummy")),
                "VistaSoft Cloud Drive");

            builder.UseLog4NetLogging(settingsPath, "CloudDriveService")
                .AddAutoUpdate(settingsPath)
                .AddWebClient()
                .AddTelemetry()
                .AddUpload();

            builder.Services
                .AddNativeLanguageSupport(Assembly.GetExecutingAssembly())
                .AddUnitOfWork()
                .AddMediatR(conf =>
                {
                    // Scoped, so each request or scope gets its own mediator and handlers, which
                    // matches the scoped unit-of-work behaviour.
                    conf.Lifetime = ServiceLifetime.Scoped;
                    conf.RegisterServicesFromAssemblyContaining<Program>()
                        .AddOpenBehavior(typeof(LoggingBehavior<,>), ServiceLifetime.Scoped)
                        .AddUnitOfWork();
                    // TaskWhenAllPublisher starts all handlers of a notification at once and
                    // awaits them together, and the logging publisher wraps that call.
                    conf.NotificationPublisher = new LoggingNotificationPublisher(LoggingExtensions.LoggerFactory, new TaskWhenAllPublisher());
                })
                .AddLiteDbDocuments(Path.Combine(settingsPath, "cloud-drive.db"))
                .AddAgentUserInterface()
                .AddLifecycle()
                .AddCryptography()
                .AddIntegrityCheck()
                .AddCustomBackups()
                .AddRestic(Path.Combine(settingsPath, "Restic"))
                .AddRestore()
                .AddTrayIpc()
                .AddApplicationState()
                .AddWindowsService(options => { options.ServiceName = "VistaSoft Cloud Drive Agent"; });

            builder.WebHost.UseKestrel(ConfigureKestrel);

            var app = builder.Build();

            // These steps need the built service provider, so they can only run after Build.
            app.Services.ConnectUnhandledExceptionLogger();
            app.Services.ConnectTranslatorRegistry();
            app.Services.UseAgentUserInterface();

            app.UseStaticFiles();

            app.UseRouting();
            // Must come after UseRouting and before the endpoint mappings so that the culture is
            // set before Blazor and the pages run.
            app.UseRequestLocalization(NativeLanguageSupportExtensions.SupportedLanguages.ToArray());

            app.MapBlazorHub();
            // Any path not matched by a static file or the Blazor hub is served by the _Host page,
            // which boots the Blazor app.
            app.MapFallbackToPage("/_Host");

            // Runs until the host is told to stop, for example by the service control manager when
            // run as a Windows service.
            await app.RunAsync();
        }

        internal static void ConfigureKestrel(KestrelServerOptions serverOptions)
        {
            // Binds to loopback only, so the UI cannot be reached from other machines. The
            // certificate is looked up by subject name, and because allowInvalid is false, only a
            // valid certificate is accepted.
            serverOptions.Listen(IPAddress.Loopback, GetPortNumber(0),
                 // The machine's store on Windows; elsewhere only the user's store holds personal certificates.
                 o => { o.UseHttps(StoreName.My, "VistaSoftCloudDrive", allowInvalid: false,
                                   location: OperatingSystem.IsWindows() ? StoreLocation.LocalMachine : StoreLocation.CurrentUser); });
        }

        /// <summary>
        /// Probes port 7097 on localhost. If the connection succeeds, something already listens
        /// there and the method returns other; with 0 this lets the OS pick a free port. If the
        /// connection fails, 7097 is free and is returned.
        /// </summary>
        internal static int GetPortNumber(int other)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect("localhost", 7097);
                client.Close();
                return other;
            }
            catch
            {
                return 7097;
            }
        }
    }
}
