using Lordatec.CloudDrive.Agent.Service.Lifecycle;
using Lordatec.CloudDrive.Agent.Service.UI;
using Microsoft.AspNetCore.Hosting;
using Lordatec.Framework.Common.NativeLanguageSupport;
using MediatR;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// Program.cs points static registries (translations) at its container: it runs alone.
/// </summary>
[CollectionDefinition(nameof(ServiceContainerTests), DisableParallelization = true)]
[Collection(nameof(ServiceContainerTests))]
public sealed class ServiceContainerTests : IDisposable
{
    /// <summary>
    /// The service as Program.cs builds it; the Development environment validates every registration
    /// on build (ValidateOnBuild) and the scopes of what is resolved.
    /// </summary>
    [Fact]
    public void ContainerResolvesEveryHandlerAndScreen()
    {
        using var vistaSoft = new VistaSoftLayout();
        Environment.SetEnvironmentVariable("VistaSoft__InstallPath", vistaSoft.InstallPath);
        Environment.SetEnvironmentVariable("VistaSoft__DataPath", Path.Combine(vistaSoft.Root, "Data"));
        foreach (var url in new[] { "LordatecId__Url", "LordatecPay__Url", "WebClient__ProvisionUrl", "WebClient__BackupUrl", "AutoUpdate__VersionApiUrl" })
            Environment.SetEnvironmentVariable(url, "http://127.0.0.1:9/");
        // Without a server address (the test server has none) the service would stop as it starts.
        using var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(web => web.ConfigureServices(services =>
            services.Remove(services.Single(s => s.ImplementationType == typeof(AppLifetimeEventHandler)))));

        using var scope = factory.Services.CreateScope();

        var handlers = typeof(Program).Assembly.GetTypes()
            .Where(t => t is { IsAbstract: false, IsGenericTypeDefinition: false })
            .SelectMany(t => t.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() is var d &&
                            (d == typeof(IRequestHandler<,>) || d == typeof(IRequestHandler<>) || d == typeof(INotificationHandler<>)))
                .Select(i => (Type: t, Interface: i)))
            .ToList();
        Assert.NotEmpty(handlers);
        foreach (var (type, handlerInterface) in handlers)
        {
            Assert.Contains(scope.ServiceProvider.GetServices(handlerInterface), h => h!.GetType() == type);
        }

        var screens = typeof(Program).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(IScreen).IsAssignableFrom(t)).ToList();
        Assert.NotEmpty(screens);
        foreach (var screen in screens)
        {
            Assert.NotNull(scope.ServiceProvider.GetRequiredService(screen));
        }
    }

    public void Dispose() => TranslatorRegistry.Reset();
}
