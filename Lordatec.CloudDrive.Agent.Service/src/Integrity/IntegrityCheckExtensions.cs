/*
 * Registers the process and poller as singletons, so their run state and pending poll are shared,
 * and the manager as scoped.
 */
namespace Lordatec.CloudDrive.Agent.Service.Integrity;

public static class IntegrityCheckExtensions
{
    public static IServiceCollection AddIntegrityCheck(this IServiceCollection services)
    {
        services.AddSingleton<IntegrityCheckProcess>()
            .AddSingleton<IntegrityCheckPoller>()
            .AddScoped<IntegrityCheckManager>();
        
        return services;
    }
}
