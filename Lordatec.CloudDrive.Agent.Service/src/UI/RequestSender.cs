/*
 * Implements the MediatR sender for screens by pushing each request onto the thread pool and
 * dispatching it through the SendAsync extension on the service scope factory. Streaming requests
 * are not supported and throw NotSupportedException.
 */
using Lordatec.CloudDrive.Common.UnitOfWork;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public sealed class RequestSender
    : ISendRequest
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public RequestSender(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
    {
        // Task.Run moves dispatch off the caller's thread, so a screen awaiting this does not run
        // the handler's synchronous part on its own thread; an already cancelled token keeps the
        // work from starting.
        return Task.Run(() => _serviceScopeFactory.SendAsync(request, cancellationToken), cancellationToken);
    }

    public Task Send<TRequest>(TRequest request, CancellationToken cancellationToken = default)
        where TRequest : IRequest
    {
        return Task.Run(() => _serviceScopeFactory.SendAsync(request, cancellationToken), cancellationToken);
    }

    public Task<object?> Send(object request, CancellationToken cancellationToken = default)
    {
        // The cast expects the object overload to return a Task<object?>; if it does not, the
        // InvalidCastException is raised inside the lambda and surfaces through the returned task.
        return Task.Run(() => (Task<object?>)_serviceScopeFactory.SendAsync(request, cancellationToken), cancellationToken);
    }

    public IAsyncEnumerable<TResponse> CreateStream<TResponse>(IStreamRequest<TResponse> request,
        CancellationToken cancellationToken = default)
    {
        throw new NotSupportedException();
    }

    public IAsyncEnumerable<object?> CreateStream(object request, CancellationToken cancellationToken = default)
    {
        throw new NotSupportedException();
    }
}
