/*
 * Registers the custom backup services with the dependency injection container in one chained
 * call.
 */
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using static Lordatec.CloudDrive.Agent.Service.Integrity.RunIntegrityCheck;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

public static class CustomBackupsExtension
{
    public static IServiceCollection AddCustomBackups(this IServiceCollection services)
    {
        // Most services are singletons, one instance per container. The repository and error
        // checker are scoped, yet the repository's flags are still shared because its dictionary
        // is static.
        return services.AddSingleton<PasswordEncryption>()
            .AddSingleton<CustomBackupStorage>()
            .AddSingleton<SynchronizationControl>()
            .AddSingleton<RestoreControl>()
            .AddSingleton<RestoreBackup.IMoveFilesFromTemp, MoveFilesFromTemp>()
            .AddSingleton<ICheckCustomBackups, CheckBackups>()
            .AddSingleton<ReinitializeBackup>()
            .AddScoped<CustomBackupRepository>()
            .AddScoped<CustomBackupErrorChecker>();
    }
}
