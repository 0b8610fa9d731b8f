/*
 * Registers OpenTelemetry tracing only when the Telemetry configuration section sets
 * IsTelemetryEnabled; a missing section counts as disabled. When enabled, every trace is sampled
 * and outgoing HttpClient calls are instrumented.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using OpenTelemetry.Trace;

namespace Lordatec.CloudDrive.Agent.Service.Telemetry;

public static class TelemetryExtensions
{
    public static IHostApplicationBuilder AddTelemetry(this IHostApplicationBuilder builder)
    {
        var section = builder.Configuration.GetSection(TelemetryOptions.Telemetry);
        var telemetryOptions = section.Get<TelemetryOptions>() ?? new TelemetryOptions();
        if (!telemetryOptions.IsTelemetryEnabled)
            return builder;

        builder.Services.AddOpenTelemetry()
            .WithTracing(providerBuilder =>
            {
                providerBuilder.SetSampler(new AlwaysOnSampler());
                providerBuilder.AddHttpClientInstrumentation();
            });

        return builder;
    }
}
