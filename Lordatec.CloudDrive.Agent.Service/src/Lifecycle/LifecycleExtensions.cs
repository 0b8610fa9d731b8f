/*
 * Registers the lifetime event handler, one shared request scheduler and the hosted loop that runs
 * due scheduled requests.
 */
using Lordatec.CloudDrive.Agent.Service.Lifecycle.Scheduler;

namespace Lordatec.CloudDrive.Agent.Service.Lifecycle;

public static class LifecycleExtensions
{
    public static IServiceCollection AddLifecycle(this IServiceCollection services)
    {
        services.AddHostedService<AppLifetimeEventHandler>();
        services.AddSingleton<RequestScheduler>();
        services.AddHostedService<ScheduleExecution>();

        return services;
    }
}
