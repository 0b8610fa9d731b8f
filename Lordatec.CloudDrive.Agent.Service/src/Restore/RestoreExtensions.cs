/*
 * Registers RestoreProcess as a singleton, so every handler that receives it shares one instance.
 */
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;

using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

public static class RestoreExtensions
{
    public static IServiceCollection AddRestore(this IServiceCollection services)
    {
        services.AddSingleton<RestoreProcess>();
        
        return services;
    }
}
