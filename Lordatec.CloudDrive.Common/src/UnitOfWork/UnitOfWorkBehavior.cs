using MediatR;

namespace Lordatec.CloudDrive.Common.UnitOfWork;


/// <summary>
/// Provides commit and rollback logic for a request.
/// </summary>
public sealed class UnitOfWorkBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
{
    private readonly ResourceManager _resources;


    /// <summary>
    /// Constructor for <see cref="UnitOfWorkBehavior{TRequest, TResponse}"/>.
    /// </summary>
    public UnitOfWorkBehavior(ResourceManager resources)
    {
        _resources = resources;
    }


    /// <summary>
    /// Implements the commit and rollback logic.
    /// </summary>
    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        TResponse response;

        try
        {
            // Only the handler's own exceptions are caught. A failure in CommitAsync propagates
            // without a rollback call.
            response = await next();
        }
        catch (Exception ex)
        {
            await _resources.RollbackAsync(ex);
            // The exception is rethrown after rollback, so the caller still sees the original
            // failure.
            throw;
        }

        // Commit runs only when the handler completed without throwing.
        await _resources.CommitAsync();
        return response;
    }
}
