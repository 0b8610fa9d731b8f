/*
 * Wires the unit of work into dependency injection: MediatR gets this assembly's handlers and the
 * commit-or-rollback behavior, and the container gets their resources.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Common.UnitOfWork;

public static class UnitOfWorkExtension
{
    public static MediatRServiceConfiguration AddUnitOfWork(this MediatRServiceConfiguration configuration)
    {
        return configuration
            .RegisterServicesFromAssemblyContaining(typeof(UnitOfWorkExtension))
            .AddOpenBehavior(typeof(UnitOfWorkBehavior<,>), ServiceLifetime.Scoped);
    }

    public static IServiceCollection AddUnitOfWork(this IServiceCollection services)
    {
        // Scoped, so each new scope gets its own ResourceManager.
        return services
            .AddScoped<ResourceManager>()
            .AddScoped<IExecuteOnCommit, OnCommitCallbacks>();
    }
}
