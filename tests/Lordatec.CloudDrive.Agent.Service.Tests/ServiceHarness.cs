/*
 * Provides three things the service tests build on. FakeCloud hosts an ASP.NET Core app on a
 * loopback port and serves the routes that a test maps. VistaSoftLayout writes an installation and
 * data tree into a temporary folder. ServiceHarness builds the service's generic host over its own
 * temporary data folder, with its cloud clients pointed at a FakeCloud when one is given, and
 * sends MediatR requests in new scopes. A FakeCloud must exist before the harness that uses it,
 * and tests dispose the harness before the cloud and the layout.
 */
using System.Text.Json;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Application;
using Lordatec.CloudDrive.Agent.Service.AutoUpdate;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using Lordatec.CloudDrive.Agent.Service.Integrity;
using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Agent.Service.LiteDb;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Restic;
using Lordatec.CloudDrive.Agent.Service.Restore;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Agent.Service.TrayIpc;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Agent.Service.VistaSoft;
using Lordatec.CloudDrive.Agent.Service.WebClient;
using Lordatec.CloudDrive.Common.UnitOfWork;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity.CheckBackups;
using static Lordatec.CloudDrive.Agent.Service.Integrity.RunIntegrityCheck;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// A cloud on 127.0.0.1 for the service's web clients: the test maps the routes it answers.
/// </summary>
internal sealed class FakeCloud : IAsyncDisposable
{
    private readonly WebApplication _app;

    /// <summary>
    /// Port 0 lets the operating system choose a free port. The app starts synchronously inside the
    /// constructor, and the address it bound becomes Uri.
    /// </summary>
    public FakeCloud(Action<WebApplication> map)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _app = builder.Build();
        map(_app);
        _app.StartAsync().GetAwaiter().GetResult();
        // The trailing slash makes relative request paths append to the base address instead of
        // replacing its last segment.
        Uri = new Uri(_app.Urls.First() + "/");
    }

    public Uri Uri { get; }

    /// <summary>
    /// Each call returns a new HttpClient on the cloud's address.
    /// </summary>
    public HttpClient CreateClient() => new() { BaseAddress = Uri };

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}

/// <summary>
/// A VistaSoft installation with its data folder as the service reads them (an institution whose
/// images are watched, encryption disabled).
/// </summary>
internal sealed class VistaSoftLayout : IDisposable
{
    /// <summary>
    /// Root already holds a new temporary folder, because property initializers run before the
    /// constructor body.
    /// </summary>
    public VistaSoftLayout()
    {
        var serverData = Path.Combine(Root, "Data", "Server");
        Directory.CreateDirectory(InstallPath);
        Directory.CreateDirectory(ImagesPath);
        Directory.CreateDirectory(Path.Combine(serverData, "ImageManagement"));
        Directory.CreateDirectory(Path.Combine(serverData, "Site"));
        Directory.CreateDirectory(Path.Combine(serverData, "Framework"));
        File.WriteAllText(Path.Combine(InstallPath, "Version.txt"), "5.0.0");
        // DeploymentConfig.json lists one server service component whose DataPath points at the
        // Data/Server folder.
        File.WriteAllText(Path.Combine(InstallPath, "DeploymentConfig.json"), JsonSerializer.Serialize(new
        {
            Applications = new[] { new { ComponentType = "VistaSoft.ServerService", Configuration = new { DataPath = serverData } } }
        }));
        // One institution, whose images and database paths lie in the layout.
        File.WriteAllText(Path.Combine(serverData, "ImageManagement", "Institutions.json"), JsonSerializer.Serialize(new
        {
            Institutions = new[] { new { Institution = new { Uid = InstitutionUid, Name = "Practice" }, ImagesPath, DatabasePath = serverData } }
        }));
        // The encryption status is written as a JSON string.
        File.WriteAllText(Path.Combine(serverData, "Site", "EncryptionStatus.json"), "\"Disabled\"");
    }

    public string Root { get; } = Directory.CreateTempSubdirectory("vistasoft-").FullName;
    /// <summary>
    /// Both paths are derived from Root on every read.
    /// </summary>
    public string InstallPath => Path.Combine(Root, "Install");
    public string ImagesPath => Path.Combine(Root, "Data", "Server", "Images");
    public Guid InstitutionUid { get; } = Guid.NewGuid();

    public void Dispose() => Directory.Delete(Root, true);
}

/// <summary>
/// The service's parts registered as Program.cs registers them, on a database of its own, with
/// the cloud clients on a <see cref="FakeCloud"/> (without one: Program.cs's own web clients, which
/// the settings point at the stand-ins).
/// </summary>
internal sealed class ServiceHarness : IDisposable
{
    private readonly IHost _host;
    /// <summary>
    /// Holds the LiteDB file and the restic folder, plus the auto-update data when there is no
    /// cloud. Dispose deletes it.
    /// </summary>
    private readonly string _dataPath = Directory.CreateTempSubdirectory("service-").FullName;

    public ServiceHarness(FakeCloud? cloud, VistaSoftLayout? vistaSoft = null, Dictionary<string, string?>? settings = null,
                          Action<IServiceCollection>? configure = null)
    {
        var builder = Host.CreateEmptyApplicationBuilder(new HostApplicationBuilderSettings());
        // These are the base settings. A later in-memory source overrides any key it repeats, so
        // the test's settings win. Without a layout, the install path points at a "none" folder
        // that is never created.
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["VistaSoft:InstallPath"] = vistaSoft?.InstallPath ?? Path.Combine(_dataPath, "none"),
            ["LordatecId:Url"] = "http://127.0.0.1:9/",
            ["LordatecId:ClientId"] = "agent",
            ["LordatecPay:Url"] = "http://127.0.0.1:9/pay",
        });
        if (settings != null)
            builder.Configuration.AddInMemoryCollection(settings);

        builder.AddVistaSoft(out _).AddLordatecId();
        builder.AddUpload();
        var services = builder.Services;
        services.AddLogging();
        services.AddSingleton(typeof(ILogger<>), typeof(Log4NetLogger<>));
        services.AddDataProtection().UseEphemeralDataProtectionProvider();
        services.AddUnitOfWork()
                .AddMediatR(conf =>
                {
                    // Handlers are resolved per scope, so every request sent through Send gets its
                    // handlers from the scope created for it.
                    conf.Lifetime = ServiceLifetime.Scoped;
                    // Handlers are registered from the service's assembly, the one containing
                    // Program.
                    conf.RegisterServicesFromAssemblyContaining<Program>().AddUnitOfWork();
                })
                .AddLiteDbDocuments(Path.Combine(_dataPath, "cloud-drive.db"))
                .AddAgentUserInterface()
                .AddLifecycle()
                .AddCryptography()
                .AddIntegrityCheck()
                .AddCustomBackups()
                .AddRestic(Path.Combine(_dataPath, "Restic"))
                .AddRestore()
                .AddTrayIpc()
                .AddApplicationState();

        // The cloud clients, on the fake cloud, or Program.cs's own on the stand-ins.
        if (cloud == null)
            builder.AddAutoUpdate(_dataPath).AddWebClient();
        else
            services.AddScoped(_ => new BackupClient(cloud.CreateClient()))
                .AddScoped<IUploadFile>(s => s.GetRequiredService<BackupClient>())
                .AddScoped<IGetBackupStats>(s => s.GetRequiredService<BackupClient>())
                .AddScoped<ICheckUploadIntegrity>(s => s.GetRequiredService<BackupClient>())
                .AddScoped<IStartRestore>(s => s.GetRequiredService<BackupClient>())
                .AddScoped<IGetIntegrityCheckState>(s => s.GetRequiredService<BackupClient>())
                .AddScoped<IFinalizeRestore>(s => s.GetRequiredService<BackupClient>())
                .AddScoped<IDownloadChunk>(s => s.GetRequiredService<BackupClient>())
                .AddScoped(_ => new CustomBackupsClient(cloud.CreateClient()))
                .AddScoped<IPrepareIntegrityCheck>(s => s.GetRequiredService<CustomBackupsClient>())
                .AddScoped<CustomBackupRepository.IGetCustomBackups>(s => s.GetRequiredService<CustomBackupsClient>())
                .AddScoped<CustomBackupRepository.ISetBackupCorrupted>(s => s.GetRequiredService<CustomBackupsClient>())
                .AddScoped<IProvisioningApi>(_ => new ProvisioningClient(cloud.CreateClient()));
        // The test's registrations come last, so for any service type they add again, they are the
        // ones resolved.
        configure?.Invoke(services);

        _host = builder.Build();
        // Runs on the built provider, before any test code uses it.
        _host.Services.UseAgentUserInterface();
    }

    public IServiceProvider Services => _host.Services;

    public IServiceScopeFactory Scopes => _host.Services.GetRequiredService<IServiceScopeFactory>();

    public T Get<T>() where T : notnull => _host.Services.GetRequiredService<T>();

    /// <summary>
    /// Each request is sent through the scope factory with no cancellation.
    /// </summary>
    public Task<TResponse> Send<TResponse>(IRequest<TResponse> request) => Scopes.SendAsync(request, CancellationToken.None);

    public Task Send(IRequest request) => Scopes.SendAsync(request, CancellationToken.None);

    /// <summary>
    /// Creates the user's key, as setup does.
    /// </summary>
    public Task CreateKey() => Send(new CreateKeyRequest { Password = Secure("Secret-Password-1") });

    /// <summary>
    /// Copies the text into a SecureString character by character, and leaves it writable.
    /// </summary>
    public static System.Security.SecureString Secure(string text)
    {
        var secure = new System.Security.SecureString();
        foreach (var c in text) secure.AppendChar(c);
        return secure;
    }

    /// <summary>
    /// Disposing the provider first stops its watchers.
    /// </summary>
    public void Dispose()
    {
        // The VistaSoft watchers stop, and a reload that a change started ends, before the
        // database closes under it.
        var vistaSoft = Get<VistaSoftSourceFileProvider>();
        ((IDisposable)vistaSoft).Dispose();
        // The provider's private reload lock is read by reflection.
        var reload = (Lordatec.Framework.Common.AsyncLock)typeof(VistaSoftSourceFileProvider)
            .GetField("_reloadLock", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(vistaSoft)!;
        // Entering the lock and releasing it at once waits for any reload in progress to end. The
        // wait blocks synchronously.
        reload.EnterAsync().Result.Dispose();
        // The host is disposed, which closes the database, only after the reload has ended. The
        // data folder is deleted last.
        _host.Dispose();
        Directory.Delete(_dataPath, true);
    }
}
