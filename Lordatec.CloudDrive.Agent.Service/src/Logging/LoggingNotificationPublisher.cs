/*
 * Decorates a MediatR notification publisher so that each handler invocation gets logged. Every
 * executor is rewrapped with a callback that logs a debug line before dispatch and an info line on
 * completion. On failure it logs an error line with the exception and rethrows. The wrapped
 * executors go on to the inner publisher, which still decides how and in what order handlers run.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.Framework;
using Lordatec.Framework.Common.Logging;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Logging;

public sealed class LoggingNotificationPublisher : INotificationPublisher
{
    public LoggingNotificationPublisher(ILoggerFactory loggerFactory, INotificationPublisher next)
    {
        _loggerFactory = loggerFactory;
        _next = next;
    }

    public Task Publish(IEnumerable<NotificationHandlerExecutor> handlerExecutors, INotification notification,
                        CancellationToken cancellationToken)
    {
        // Select is lazy, so wrappers are built only as the inner publisher enumerates them; no
        // handler runs here.
        var wrapped = handlerExecutors.Select(WrapExecutor);
        return _next.Publish(wrapped, notification, cancellationToken);
    }

    private NotificationHandlerExecutor WrapExecutor(NotificationHandlerExecutor arg) =>
        new(arg.HandlerInstance, (notification, ct) => LogCallback(arg.HandlerInstance, arg.HandlerCallback, notification, ct));

    private async Task LogCallback(object handler, Func<INotification, CancellationToken, Task> handlerCallback, INotification notification,
                                   CancellationToken cancellationToken)
    {
        // The logger is keyed by notification type. ObjectDetails supplies the message prefix,
        // either the rendered properties plus a trailing space or an empty string.
        var log         = _loggerFactory.Create(notification.GetType());
        var details     = ObjectDetails.For(notification, suffix: " ");
        var handlerName = TypeName.For(handler.GetType());
        log.DebugFormat("{0}Dispatch to {1}", details, handlerName);
        try
        {
            await handlerCallback(notification, cancellationToken);
            log.InfoFormat("{0}Completed on {1}", details, handlerName);
        }
        catch (Exception exception)
        {
            log.ErrorFormat(exception, "{0}Failed on {1}", details, handlerName);
            // Rethrowing after logging keeps the failure visible to the inner publisher and to the
            // caller.
            throw;
        }
    }

    private readonly ILoggerFactory     _loggerFactory;
    private readonly INotificationPublisher _next;
}
