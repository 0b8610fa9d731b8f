/*
 * Registers the application-state services: the holder and the publisher queue as singletons
 * shared by every scope, and the state manager once per scope.
 */
namespace Lordatec.CloudDrive.Agent.Service.Application;

public static class ApplicationExtensions
{
    public static IServiceCollection AddApplicationState(this IServiceCollection services)
    {
        services.AddSingleton<ApplicationStateHolder>();
        services.AddSingleton<ApplicationStateCloudPublisher.Queue>();
        services.AddScoped<ApplicationStateManager>();

        return services;
    }
}
