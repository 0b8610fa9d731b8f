using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.CloudDrive.Agent.Service.Cryptography;
using Lordatec.CloudDrive.Agent.Service.LiteDb;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// The service's database, unit of work, request handlers and cryptography, registered as
/// Program.cs registers them, on a database file of its own.
/// </summary>
internal sealed class Agent : IDisposable
{
    private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"agent-{Guid.NewGuid():N}.db");
    private readonly IHost _host;

    public Agent(Action<IServiceCollection>? configure = null)
    {
        var builder = Host.CreateEmptyApplicationBuilder(new HostApplicationBuilderSettings());
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["LordatecId:Url"] = "http://127.0.0.1:9/",
            ["LordatecId:Params"] = "",
            ["LordatecId:AccountParams"] = "",
            ["LordatecId:ClientId"] = "agent",
            ["LordatecPay:Url"] = "http://127.0.0.1:9/pay",
        });
        builder.AddLordatecId();
        var services = builder.Services;
        services.AddLogging();
        services.AddSingleton(typeof(ILogger<>), typeof(Log4NetLogger<>));
        services.AddDataProtection().UseEphemeralDataProtectionProvider();
        services.AddUnitOfWork()
                .AddMediatR(conf =>
                {
                    conf.Lifetime = ServiceLifetime.Scoped;
                    conf.RegisterServicesFromAssemblyContaining<KeyHolder>().AddUnitOfWork();
                })
                .AddLiteDbDocuments(_dbPath)
                .AddAgentUserInterface()
                .AddCryptography();
        configure?.Invoke(services);
        _host = builder.Build();
        _host.Services.UseAgentUserInterface();
    }

    public IServiceScopeFactory Scopes => _host.Services.GetRequiredService<IServiceScopeFactory>();

    /// <summary>
    /// The sender the screens use.
    /// </summary>
    public ISendRequest Sender => _host.Services.GetRequiredService<ISendRequest>();

    public T Get<T>() where T : notnull => _host.Services.GetRequiredService<T>();

    public void Dispose()
    {
        _host.Dispose();
        File.Delete(_dbPath);
    }
}
