using Lordatec.CloudDrive.Agent.Service.CustomBackups;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Destinations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Restic;

public static class ResticExtensions
{
    /// <summary>
    /// Keeps the custom backups with restic (found on the PATH); the storage is "Restic:StorageUrl"
    /// of the settings (default: Azure); <paramref name="dataPath"/> holds its cache.
    /// </summary>
    public static IServiceCollection AddRestic(this IServiceCollection services, string dataPath)
    {
        return services.AddSingleton<CustomBackupStorage.IBackupRepository>(sp =>
        {
            var configuration = sp.GetRequiredService<IConfiguration>();
            return new CustomBackupAdapter("restic", dataPath, configuration["Restic:StorageUrl"]);
        });
    }
}
