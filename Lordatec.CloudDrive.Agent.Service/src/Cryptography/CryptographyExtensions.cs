/*
 * Registers the cryptography services as singletons, so the Encryptor and Decryptor share one
 * KeyHolder and the keys loaded into it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Cryptography;

public static class CryptographyExtensions
{
    public static IServiceCollection AddCryptography(this IServiceCollection services)
    {
        services.AddSingleton<KeyHolder>();
        services.AddSingleton<Encryptor>();
        services.AddSingleton<Decryptor>();
        services.AddSingleton<IProtectKeys, KeyProtector>();
        return services;
    }
}
