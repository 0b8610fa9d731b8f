using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public static class LordatecIdExtensions
{
    /// <summary>
    /// Binds the LordatecId and LordatecPay configuration sections and registers the client, the
    /// token holder and the failure handler as singletons.
    /// </summary>
    public static IHostApplicationBuilder AddLordatecId(this IHostApplicationBuilder builder)
    {
        var lordatecIdSection = builder.Configuration.GetSection(LordatecIdOptions.Section);
        builder.Services.Configure<LordatecIdOptions>(lordatecIdSection);

        var lordatecPaySection = builder.Configuration.GetSection(LordatecPayOptions.Section);
        builder.Services.Configure<LordatecPayOptions>(lordatecPaySection);

        // These are singletons, so every consumer sees the same tokens and the same handler cache.
        builder.Services.AddSingleton<ILordatecIdClient, OidcClientAdapter>()
               .AddSingleton<TokenHolder>()
               .AddSingleton<AuthenticationFailureHandler>();

        return builder;
    }
}
