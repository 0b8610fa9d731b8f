/*
 * Registers the VistaSoft services as singletons on the host builder and hands back the options
 * from AddVistaSoftConfig through the out parameter. Interfaces are registered through factories
 * that resolve the concrete singleton, so each group of interfaces shares one instance with its
 * concrete type.
 */
using System.Diagnostics.CodeAnalysis;
using Lordatec.CloudDrive.Agent.Common.VistaSoft;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

public static class VistaSoftExtensions {
    public static IHostApplicationBuilder AddVistaSoft(this IHostApplicationBuilder builder,
                                                       [NotNull] out VistaSoftOptions options) {
        builder.Services.AddSingleton<VistaSoftDbIdent>();
        builder.Services.AddSingleton<VistaSoftInstallation>();
        builder.Services.AddSingleton<VistaSoftSourceFileProvider>();
        // The five interfaces below all resolve to the single VistaSoftSourceFileProvider
        // instance.
        builder.Services.AddSingleton<IMonitorSourceFiles>(services => services.GetRequiredService<VistaSoftSourceFileProvider>());
        builder.Services.AddSingleton<IProvideVistaSoftInfo>(services => services.GetRequiredService<VistaSoftSourceFileProvider>());
        builder.Services.AddSingleton<IProvideInvalidPaths>(services => services.GetRequiredService<VistaSoftSourceFileProvider>());
        builder.Services.AddSingleton<IGetBackupableDataSize>(services => services.GetRequiredService<VistaSoftSourceFileProvider>());
        builder.Services.AddSingleton<IAccessSourceFile>(services => services.GetRequiredService<VistaSoftSourceFileProvider>());

        // This mapping has its own singleton, so ICreateDatabaseUidFile gets a different
        // VistaSoftDbIdent instance than requests for the concrete type.
        builder.Services.AddSingleton<ICreateDatabaseUidFile, VistaSoftDbIdent>();

        // AddVistaSoftConfig fills the out options and returns the builder, whose services then
        // receive the controller.
        builder.AddVistaSoftConfig(out options).Services.AddSingleton<VistaSoftController>();

        // Shutdown, restore and startup all resolve to the same controller instance.
        builder.Services.AddSingleton<IShutdownVistaSoft>(services => services.GetRequiredService<VistaSoftController>());
        builder.Services.AddSingleton<IRestoreVistaSoft>(services => services.GetRequiredService<VistaSoftController>());
        builder.Services.AddSingleton<IStartupVistaSoft>(services => services.GetRequiredService<VistaSoftController>());

        builder.Services.AddSingleton<IOpenRestoreFile, OpenRestoreFile>();

        return builder;
    }
}
