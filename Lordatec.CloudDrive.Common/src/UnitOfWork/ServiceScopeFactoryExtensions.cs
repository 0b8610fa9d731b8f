using Microsoft.Extensions.DependencyInjection;
using MediatR;
using Lordatec.Framework.Common;

namespace Lordatec.CloudDrive.Common.UnitOfWork;


/// <summary>
/// <para>
/// Extension methods for <see cref="IServiceScopeFactory"/>.
/// </para>
/// <para>
/// These methods allow you to send requests and publish notifications in a new scope that is then
/// disposed when the operation is done. This allows executing requests in a background thread and
/// without a service scope from ASP.NET.
/// </para>
/// </summary>
public static class ServiceScopeFactoryExtensions
{
    /// <summary>
    /// Publishes <see cref="INotification"/> in a new lifetime scope that is then disposed when done.
    /// </summary>
    public static Task PublishAsync<TNotification>(
        this IServiceScopeFactory factory,
        TNotification notification,
        CancellationToken cancellationToken = default)
        where TNotification : INotification
    {
        // Goes through SendAsync rather than the publisher directly, so the notification runs in
        // its own scope, and the unit-of-work behavior commits or rolls back whatever its handlers
        // did.
        return factory.SendAsync(new PublishNotificationRequest(notification), cancellationToken);
    }


    /// <summary>
    /// Publishes <see cref="INotification"/> in a new lifetime scope that is then disposed.
    /// The operation is executed in a background thread.
    /// </summary>
    public static void PublishNoWait<TNotification>(
        this IServiceScopeFactory factory,
        TNotification notification,
        CancellationToken cancellationToken = default)
        where TNotification : INotification
    {
        // The task is not awaited, and its exceptions are swallowed. The caller gets no failure
        // signal, and the scope is disposed only when the publish completes.
        factory.SendAsync(new PublishNotificationRequest(notification), cancellationToken).IgnoreResultAndExceptions();
    }


    /// <summary>
    /// <para>
    /// Sends the <paramref name="request"/> through the mediator in a new scope that is then disposed when done.
    /// The operation is executed in a background thread.
    /// </para>
    /// <para>
    /// When the result of this function is awaited (<see langword="await"/> keyword), the call is made
    /// within the caller's <see cref="ExecutionContext"/>, allowing you to access its <see cref="AsyncLocal{T}"/>s
    /// that may hold additional contextual information such as user or session objects.
    /// However, synchronization is maintained so that the resuming context knows when this call is complete.
    /// </para>
    /// </summary>
    public static Task<TResponse> SendAsync<TResponse>(
        this IServiceScopeFactory factory,
        IRequest<TResponse> request,
        CancellationToken cancellationToken = default)
    {
        // The request gets a fresh scope, so scoped services such as ResourceManager are not
        // shared with the caller's scope.
        return factory.SendInNewScope(s => s.Send(request, cancellationToken));
    }


    /// <summary>
    /// <para>
    /// Sends the <paramref name="request"/> through the mediator in a new scope that is then disposed when done.
    /// The operation is executed in a background thread.
    /// </para>
    /// <para>
    /// When the result of this function is awaited (<see langword="await"/> keyword), the call is made
    /// within the caller's <see cref="ExecutionContext"/>, allowing you to access its <see cref="AsyncLocal{T}"/>s
    /// that may hold additional contextual information such as user or session objects.
    /// However, synchronization is maintained so that the resuming context knows when this call is complete.
    /// </para>
    /// </summary>
    public static Task SendAsync<TRequest>(
        this IServiceScopeFactory factory,
        TRequest request,
        CancellationToken cancellationToken = default) where TRequest : IRequest
    {
        // Same as the typed overload, for requests without a response. The returned task completes
        // when the handler and its commit or rollback finish.
        return factory.SendInNewScope(s => s.Send(request, cancellationToken));
    }


    /// <summary>
    /// Sends the <paramref name="request"/> through the mediator in a new
    /// scope that is then disposed when done.
    /// The operation is executed in a background thread.
    /// </summary>
    public static void SendNoWait<TRequest>(
        this IServiceScopeFactory factory,
        TRequest request,
        CancellationToken cancellationToken = default) where TRequest : IRequest
    {
        // Fire-and-forget: the caller cannot observe failures, and the cancellation token is the
        // only way to stop the work early.
        factory.SendInNewScope(s => s.Send(request, cancellationToken)).IgnoreResultAndExceptions();
    }


    /// <summary>
    /// <para>
    /// Sends the <paramref name="request"/> through the mediator in a new scope that is then disposed when done.
    /// The operation is executed in a background thread.
    /// </para>
    /// <para>
    /// When the result of this function is awaited (<see langword="await"/> keyword), the call is made
    /// within the caller's <see cref="ExecutionContext"/>, allowing you to access its <see cref="AsyncLocal{T}"/>s
    /// that may hold additional contextual information such as user or session objects.
    /// However, synchronization is maintained so that the resuming context knows when this call is complete.
    /// </para>
    /// </summary>
    public static Task<object?> SendAsync(
        this IServiceScopeFactory factory,
        object request,
        CancellationToken cancellationToken = default)
    {
        // This cast assumes the sender returns a Task<object?> for an untyped request. If the
        // runtime task has another type, the cast throws InvalidCastException before anything is
        // awaited, and the scope is still disposed.
        return factory.SendInNewScope(s => (Task<object?>)s.Send(request, cancellationToken));
    }


    /// <summary>
    /// <para>
    /// Creates and disposes a mediator scope for executing <paramref name="func"/>.
    /// </para>
    /// <para>
    /// When the result of this function is awaited (<see langword="await"/> keyword), the call is made
    /// within the caller's <see cref="ExecutionContext"/>, allowing you to access its <see cref="AsyncLocal{T}"/>s
    /// that may hold additional contextual information such as user or session objects.
    /// However, synchronization is maintained so that the resuming context knows when this call is complete.
    /// </para>
    /// </summary>
    private static async Task<TResult> SendInNewScope<TResult>(this IServiceScopeFactory factory, Func<ISender, Task<TResult>> func)
    {
        // The scope is disposed only after the awaited call completes. Disposing it earlier would
        // tear down scoped services while the handler still uses them.
        var scope = factory.CreateScope();

        try
        {
            var mediator = scope.ServiceProvider.GetRequiredService<ISender>();
            // Awaiting here, rather than returning the task, keeps the finally block from
            // disposing the scope before the request finishes.
            return await func(mediator);
        }
        finally
        {
            scope?.Dispose();
        }
    }


    /// <summary>
    /// <para>
    /// Creates and disposes a mediator scope for executing <paramref name="func"/>.
    /// </para>
    /// <para>
    /// When the result of this function is awaited (<see langword="await"/> keyword), the call is made
    /// within the caller's <see cref="ExecutionContext"/>, allowing you to access its <see cref="AsyncLocal{T}"/>s
    /// that may hold additional contextual information such as user or session objects.
    /// However, synchronization is maintained so that the resuming context knows when this call is complete.
    /// </para>
    /// </summary>
    private static async Task SendInNewScope(this IServiceScopeFactory factory, Func<ISender, Task> func)
    {
        // Same lifetime rule as the generic version: the scope must outlive the awaited handler.
        var scope = factory.CreateScope();

        try
        {
            var mediator = scope.ServiceProvider.GetRequiredService<ISender>();
            await func(mediator);
        }
        finally
        {
            scope?.Dispose();
        }
    }


    /// <summary>
    /// Runs the specified service method during a unit of work.
    /// </summary>
    public static Task<TResult> RunInNewScopeAsync<TService, TResult>(this IServiceScopeFactory factory, Func<TService, Task<TResult>> func)
    {
        // The service is resolved inside the handler, from the new scope's provider. It therefore
        // shares that scope with the ResourceManager that commits or rolls back its work.
        return factory.SendAsync(new AnonymousUnitOfWorkRequest<TResult>(services =>
            func(services.GetRequiredService<TService>())));
    }


    /// <summary>
    /// Runs the specified service method during a unit of work.
    /// </summary>
    public static Task RunInNewScopeAsync<TService>(this IServiceScopeFactory factory, Func<TService, Task> func)
    {
        // Non-generic variant: the work still passes through the pipeline, so it is committed on
        // success and rolled back on an exception.
        return factory.SendAsync(new AnonymousUnitOfWorkRequest(services =>
            func(services.GetRequiredService<TService>())));
    }

    public sealed class AnonymousUnitOfWorkRequest<TResult> : IRequest<TResult>
    {
        public AnonymousUnitOfWorkRequest(Func<IServiceProvider, Task<TResult>> func)
        {
            Func = func;
        }
        public Func<IServiceProvider, Task<TResult>> Func { get; }
    }

    /// <summary>
    /// The injected provider is the provider of the scope that resolved this handler, so services
    /// obtained through it belong to that scope.
    /// </summary>
    public sealed class AnonymousUnitOfWorkHandler<TResult>(IServiceProvider services) : IRequestHandler<AnonymousUnitOfWorkRequest<TResult>, TResult>
    {
        private readonly IServiceProvider _services = services;

        public Task<TResult> Handle(AnonymousUnitOfWorkRequest<TResult> request, CancellationToken cancellationToken) => request.Func(_services);
    }

    public sealed class AnonymousUnitOfWorkRequest : IRequest
    {
        public AnonymousUnitOfWorkRequest(Func<IServiceProvider, Task> func)
        {
            Func = func;
        }
        public Func<IServiceProvider, Task> Func { get; }
    }

    /// <summary>
    /// Like the generic handler, the delegate receives this scope's provider, not the caller's.
    /// </summary>
    public sealed class AnonymousUnitOfWorkHandler(IServiceProvider container) : IRequestHandler<AnonymousUnitOfWorkRequest>
    {
        private readonly IServiceProvider _container = container;

        public Task Handle(AnonymousUnitOfWorkRequest request, CancellationToken cancellationToken) => request.Func(_container);
    }


    public sealed class PublishNotificationRequest : IRequest
    {
        public PublishNotificationRequest(INotification notification)
        {
            Notification = notification;
        }
        public INotification Notification { get; }
    }

    /// <summary>
    /// Wrapping a notification as a request lets publishing reuse the scope creation and the
    /// unit-of-work pipeline built for requests.
    /// </summary>
    public sealed class PublishNotificationHandler : IRequestHandler<PublishNotificationRequest>
    {
        private readonly IPublisher _publisher;

        public PublishNotificationHandler(IPublisher publisher)
        {
            _publisher = publisher;
        }
        public Task Handle(PublishNotificationRequest request, CancellationToken cancellationToken) => _publisher.Publish(request.Notification, cancellationToken);
    }
}
