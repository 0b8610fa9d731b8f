/*
 * Checks that AddTelemetry registers an OpenTelemetry TracerProvider only when the telemetry
 * switch is on, starting from the service's appsettings.json in the test output folder.
 */
using Lordatec.CloudDrive.Agent.Service.Telemetry;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using OpenTelemetry.Trace;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class TelemetryTests
{
    /// <summary>
    /// With the service's shipped settings no tracing is registered; enabled, the HTTP calls are
    /// traced.
    /// </summary>
    [Theory]
    [InlineData(null, false)]
    [InlineData("true", true)]
    public void TracingIsRegisteredOnlyWhenEnabled(string? enabled, bool registered)
    {
        // An empty builder loads no default sources, so the JSON file and the optional override
        // are the only configuration.
        var builder = Host.CreateEmptyApplicationBuilder(new HostApplicationBuilderSettings());
        builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
        if (enabled != null)
            builder.Configuration.AddInMemoryCollection([new(TelemetryOptions.Telemetry + ":IsTelemetryEnabled", enabled)]);

        builder.AddTelemetry();
        using var host = builder.Build();

        // GetService returns null when nothing was registered, which is the false case.
        Assert.Equal(registered, host.Services.GetService<TracerProvider>() != null);
    }
}
