using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate
{
    /// <summary>
    /// Extension methods for auto update
    /// </summary>
    public static class AutoUpdateExtensions
    {
        /// <summary>
        /// Add auto update services stuff
        /// </summary>
        /// <param name="builder">the host application builder</param>
        /// <param name="dataRootPath">the service data path</param>
        /// <returns>the builder</returns>
        public static IHostApplicationBuilder AddAutoUpdate(this IHostApplicationBuilder builder, string dataRootPath)
        {
            // These options are read once at registration to set BaseAddress. Configuration
            // changes after startup do not change it, even though IOptions is also bound to the
            // same section.
            var section = builder.Configuration
                .GetSection(AutoUpdateOptions.AutoUpdate);
            
            AutoUpdateOptions options = section.Get<AutoUpdateOptions>() ?? new AutoUpdateOptions();

            builder.Services.Configure<AutoUpdateOptions>(section);
            builder.Services.AddSingleton<AgentOutdatedChecker>();
            builder.Services.AddSingleton<AutoUpdater>();
            builder.Services.AddSingleton<InstallerStorage.ICheckFileSignature, FileSignatureChecker>();
            // A factory is needed because dataRootPath is a plain string and cannot be resolved
            // from the container.
            builder.Services.AddSingleton<InstallerStorage>(s => new InstallerStorage(dataRootPath, s.GetRequiredService<InstallerStorage.ICheckFileSignature>()));

            // Version API Client
            builder.Services.AddHttpClient<IVersionApiClient, VersionApiClient>()
                .ConfigureHttpClient(client =>
                {
                    // This runs when the typed client is created, not at startup. A missing
                    // VersionApiUrl therefore throws on the first resolution of IVersionApiClient.
                    client.BaseAddress = new Uri(options.VersionApiUrl ?? throw new InvalidOperationException("Update URL not configured!"));
                });

            // Download installer client, the uri is defined per request
            builder.Services.AddHttpClient<IDownloadInstallerClient, DownloadInstallerClient>();

            return builder;
        }
    }
}
