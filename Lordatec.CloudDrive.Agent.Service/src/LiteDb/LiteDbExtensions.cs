/*
 * Registers the LiteDB storage stack for dependency injection: a singleton BSON mapper, a
 * singleton database built from the path and that mapper, the AsyncLiteDatabase wrapper, and
 * scoped session and repository types. The mapper stores Version as text. It stores EncryptedToken
 * values in protected form, calling IProtectKeys.Protect on write and Unprotect on read, so the
 * stored string differs from the value held in memory.
 */
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.CloudDrive.Common.Documents;
using LiteDB;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.LiteDb;

using LordatecId;
using Cryptography;

public static class LiteDbExtensions
{
    public static IServiceCollection AddLiteDbDocuments(this IServiceCollection services, string dbPath)
    {
        // The factory runs when the LiteDatabase singleton is first resolved, so the file is
        // opened lazily and with the container's own mapper.
        return services.AddLiteDbDocuments((sp) => AgentDatabase.Create(dbPath, sp.GetRequiredService<BsonMapper>()));
    }

    private static IServiceCollection AddLiteDbDocuments(this IServiceCollection services,
                                                         Func<IServiceProvider, LiteDatabase> dbFactory)
    {
        services.AddSingleton(CreateBsonMapper);
        // Registered as a singleton factory, the delegate is called once and the container owns
        // the resulting LiteDatabase.
        services.AddSingleton(dbFactory);
        services.AddSingleton<AsyncLiteDatabase>();

        // Is scoped, because it is constructed within the scope of IMediator, because Resolver is injected as transient.
        services.AddScoped<LiteDbSession>();
        services.AddScoped(typeof(IRepository<>), typeof(Repository<>));
        services.AddScoped<IFileDownloadRepository, FileDownloadRepository>();
        services.AddScoped<IBackupFileRepository, BackupFileRepository>();
        return services;
    }

    public static BsonMapper CreateBasicBsonMapper()
    {
        var mapper = new BsonMapper();
        mapper.RegisterType<Version>(version => version.ToString(), versionText => new Version(versionText!));
        return mapper;
    }

    private static BsonMapper CreateBsonMapper(IServiceProvider sp)
    {
        var mapper = CreateBasicBsonMapper();
        // Both converters capture the provider, so IProtectKeys is resolved on each conversion
        // rather than when the mapper is built.
        mapper.RegisterType<EncryptedToken>(token => EncryptToken(sp, token),
                                            tokenText => DecryptToken(sp, tokenText));
        return mapper;
    }

    private static EncryptedToken DecryptToken(IServiceProvider sp, BsonValue tokenText)
    {
        // Null or empty stored text skips Unprotect and is wrapped unchanged, mirroring the empty
        // check in EncryptToken.
        if (string.IsNullOrEmpty(tokenText.AsString))
        {
            return new EncryptedToken(tokenText.AsString!);
        }

        var protector   = sp.GetRequiredService<IProtectKeys>();
        var tokenSealed = protector.Unprotect(tokenText.AsString!);
        return new EncryptedToken(tokenSealed);
    }

    private static BsonValue EncryptToken(IServiceProvider sp, EncryptedToken token)
    {
        // Empty tokens are written as they are, so no key material is needed to store or read them
        // back.
        if (token.IsEmpty)
        {
            return new BsonValue(token.Value);
        }

        var protector   = sp.GetRequiredService<IProtectKeys>();
        var tokenText   = token.Value!;
        var tokenSealed = protector.Protect(tokenText);
        return new BsonValue(tokenSealed);
    }
}
