/*
 * Registers the writer per scope, so each unit of work has its own pending changes, and one holder
 * shared by the whole process.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.TrayIpc;

public static class TrayIpcExtensions
{
    public static IServiceCollection AddTrayIpc(this IServiceCollection services)
    {
        services.AddScoped<SharedMemoryWriter>();
        services.AddSingleton<SharedMemoryHolder>();

        return services;
    }
}
