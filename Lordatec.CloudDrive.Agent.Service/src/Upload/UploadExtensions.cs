/*
 * Registers the upload services and binds the Upload configuration section to UploadOptions, also
 * copying its error threshold into the static UploadError setting.
 */
using Lordatec.CloudDrive.Agent.Service.Stats;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace Lordatec.CloudDrive.Agent.Service.Upload;

public static class UploadExtensions
{
    public static IHostApplicationBuilder AddUpload(this IHostApplicationBuilder builder)
    {
        // Bind UploadOptions and configure UploadError
        var uploadSection = builder.Configuration.GetSection(UploadOptions.Section);
        var uploadSettings = uploadSection.Get<UploadOptions>() ?? new UploadOptions();
        builder.Services.Configure<UploadOptions>(uploadSection);

        // Apply PermanentErrorThreshold from options (with min 2)
        UploadError.PermanentErrorThreshold = Math.Min(Math.Max(uploadSettings.PermanentErrorThreshold, 2), UploadError.PermanentErrorThreshold);

        // UploadControl is scoped while the rest are singletons, so each scope gets its own
        // controller sharing one loop, pause gate and set of caches.
        builder.Services
            .AddSingleton<UploadLoopPause>()
            .AddSingleton<UploadLoop>()
            .AddSingleton<CurrentUploadCache>()
            .AddSingleton<NewUploadsNotifier>()
            .AddSingleton<UploadSizeCache>()
            .AddScoped<UploadControl>();

        return builder;
    }
}
