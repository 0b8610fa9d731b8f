/*
 * Registers the service's outgoing HTTP clients: four named HttpClient registrations, each bound
 * to one or more typed-client interfaces, with base addresses read from the WebClient
 * configuration section. ProvisionUrl serves the three provisioning-side names and BackupUrl the
 * backup name. Each name gets the standard resilience handler and its own authentication flags,
 * which are configured as named options. AuthenticatedHttpClientFactory is registered as
 * IHttpClientFactory after the AddHttpClient calls. ProvisioningClient is exposed through a scoped
 * Lazy wrapper, so its three interfaces share one instance per scope that is created only on the
 * first call.
 */
using System.Linq.Expressions;
using Lordatec.CloudDrive.Agent.Service.Application;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration.AddBackup;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration.DeleteBackup;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration.UpdateBackup;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.CustomBackupRepository;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Initialization.InitializeBackup;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity.CheckBackups;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Integrity.ReinitializeBackup;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;
using static Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.SynchronizeBackup;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Integrity;
using static Lordatec.CloudDrive.Agent.Service.Integrity.RunIntegrityCheck;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Stats;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.Framework;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http.Resilience;

namespace Lordatec.CloudDrive.Agent.Service.WebClient;

public static class WebClientExtensions
{
    /// <summary>
    /// Binds the section again each time a client is configured. A missing section yields default
    /// options with null URLs, which then fail the check below.
    /// </summary>
    private static void SetupHttpClient(HttpClient httpClient,
                                        IHostApplicationBuilder builder,
                                        Expression<Func<WebClientOptions, string?>> getOption)
    {
        var section = builder.Configuration.GetSection("WebClient");
        var options = section.Get<WebClientOptions>() ?? new WebClientOptions();

        // The expression is compiled to read the property. It is also passed to GetPropertyPath so
        // the error message can name the unset setting.
        string? uri = getOption.Compile()(options);

        Check.State(uri != null, $"{getOption.GetPropertyPath()} is not configured!");

        // new Uri throws for a relative or malformed value. Relative request paths such as
        // account/state resolve against this base, so a base ending in /api without a trailing
        // slash puts them beside api instead of under it.
        httpClient.BaseAddress = new Uri(uri);
        // Every client configured here sends this fixed product token as its User-Agent.
        httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("VistaSoftCloudDriveAgent/26.10.2.60588");
    }

    extension(IHostApplicationBuilder builder)
    {
        public IHostApplicationBuilder AddWebClient()
        {
            // Consumers don't get ProvisioningClient directly; they receive it through the Lazy
            // registrations further down.
            var clientForProvisioning = builder.Services.AddHttpClient("provisioning-raw")
                                               .AddTypedClient<ProvisioningClient>()
                                               .ConfigureHttpClient(client => SetupHttpClient(client, builder,
                                                    options => options.ProvisionUrl));

            // Several interfaces share this name. Each typed registration gets its own HttpClient
            // built from the same named configuration.
            var clientForResetCustomBackup = builder.Services
                                                    .AddHttpClient("provisioning")
                                                    .AddTypedClient<IUpdateProvisionData, UpdateProvisioningClient>()
                                                    .AddTypedClient<IGetCustomBackups, CustomBackupsClient>()
                                                    .AddTypedClient<IAddCustomBackup, CustomBackupsClient>()
                                                    .AddTypedClient<IUpdateCustomBackup, CustomBackupsClient>()
                                                    .AddTypedClient<IDeleteCustomBackup, CustomBackupsClient>()
                                                    .AddTypedClient<IResetCustomBackup, CustomBackupsClient>()
                                                    .ConfigureHttpClient(client => SetupHttpClient(client, builder,
                                                         options => options.ProvisionUrl));

            var clientForDeleteAllData = builder.Services.AddHttpClient("delete-all-agent-data")
                                                .AddTypedClient<DeleteAllDataHandler.IDeleteAllAgentData, DeleteAllDataClient>()
                                                .ConfigureHttpClient(client => SetupHttpClient(client, builder,
                                                     options => options.ProvisionUrl));

            // CustomBackupsClient is also registered under the provisioning name. Its base
            // address, ProvisionUrl or BackupUrl, depends on which interface it was resolved
            // through.
            var clientForBackup = builder.Services
                                         .AddHttpClient("backup")
                                         .AddTypedClient<IUploadFile, BackupClient>()
                                         .AddTypedClient<IGetBackupStats, BackupClient>()
                                         .AddTypedClient<IStartRestore, BackupClient>()
                                         .AddTypedClient<IFinalizeRestore, BackupClient>()
                                         .AddTypedClient<IDownloadChunk, BackupClient>()
                                         .AddTypedClient<IGetIntegrityCheckState, BackupClient>()
                                         .AddTypedClient<ICheckUploadIntegrity, BackupClient>()
                                         .AddTypedClient<ISynchronizeBackup, CustomBackupsClient>()
                                         .AddTypedClient<IGetRestoreSasUri, CustomBackupsClient>()
                                         .AddTypedClient<IPrepareIntegrityCheck, CustomBackupsClient>()
                                         .AddTypedClient<IInitializeCustomBackup, CustomBackupsClient>()
                                         .AddTypedClient<ISetBackupCorrupted, CustomBackupsClient>()
                                         .ConfigureHttpClient(client => SetupHttpClient(client, builder,
                                              options => options.BackupUrl));

            // Each named pipeline gets the standard resilience handler, which applies retries, a
            // circuit breaker and timeouts to its requests.
            clientForProvisioning.AddStandardResilienceHandler();
            clientForResetCustomBackup.AddStandardResilienceHandler();
            clientForDeleteAllData.AddStandardResilienceHandler();
            clientForBackup.AddStandardResilienceHandler();

            // All three interface registrations return the same scoped Lazy, so within a scope
            // they share one ProvisioningClient. The method-group factory resolves the typed
            // client only on first use.
            builder.Services
                   .AddScoped<ProvisioningClient.Lazy>(s =>
                        new ProvisioningClient.Lazy(s.GetRequiredService<ProvisioningClient>))
                   .AddScoped<IProvisioningApi>(s => s.GetRequiredService<ProvisioningClient.Lazy>())
                   .AddScoped<ApplicationStateCloudPublisher.INotifyAgentMessage>(s =>
                        s.GetRequiredService<ProvisioningClient.Lazy>())
                   .AddScoped<PrepareAllDataDeletionHandler.IPrepareAllDataDeletion>(s =>
                        s.GetRequiredService<ProvisioningClient.Lazy>());

            // Registered after AddHttpClient, so resolving a single IHttpClientFactory yields this
            // type. The options below are keyed by each client's name.
            builder.Services.AddTransient<IHttpClientFactory, AuthenticatedHttpClientFactory>();

            // The raw provisioning client is authenticated but leaves auth failures unhandled,
            // unlike the provisioning and backup clients.
            builder.Services.Configure<AuthenticatedHttpClientFactoryOptions>(clientForProvisioning.Name, opts =>
            {
                opts.IsAuthenticated = true;
                opts.HandleAuthFailures = false;
                opts.HandleAgentOutdated = true;
            });
            
            builder.Services.Configure<AuthenticatedHttpClientFactoryOptions>(clientForResetCustomBackup.Name, opts =>
            {
                opts.IsAuthenticated = true;
                opts.HandleAuthFailures = true;
                opts.HandleAgentOutdated = true;
            });

            // Data-deletion calls are sent without authentication, and only an outdated agent is
            // handled.
            builder.Services.Configure<AuthenticatedHttpClientFactoryOptions>(clientForDeleteAllData.Name, opts =>
            {
                opts.IsAuthenticated = false;
                opts.HandleAuthFailures = false;
                opts.HandleAgentOutdated = true;
            });

            builder.Services.Configure<AuthenticatedHttpClientFactoryOptions>(clientForBackup.Name, opts =>
            {
                opts.IsAuthenticated = true;
                opts.HandleAuthFailures = true;
                opts.HandleAgentOutdated = true;
            });

            return builder;
        }
    }
}
