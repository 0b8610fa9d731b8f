/*
 * Logs each request that passes through the MediatR pipeline: a debug line before the handler
 * runs, an info line with the response on completion, and an info or error line on cancellation or
 * failure. The request details are built once and reused in every message, and exceptions are
 * rethrown after logging.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Agent.Common.Logging;
using MediatR;
using Unit = MediatR.Unit;
using ILogger = Lordatec.Framework.Common.Logging.ILogger;
using ILoggerFactory = Lordatec.Framework.Common.Logging.ILoggerFactory;

namespace Lordatec.CloudDrive.Agent.Service.Logging
{
    public sealed class LoggingBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    {
        private readonly ILoggerFactory _loggerFactory;

        public LoggingBehavior(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
        {
            // The logger is keyed by the request type, so entries are grouped under that type
            // rather than under this behavior.
            ILogger logger = _loggerFactory.Create(typeof(TRequest));

            var details = ObjectDetails.For(request, " ");

            logger.DebugFormat("{0}Dispatching", details);

            try
            {
                var result = await next();

                logger.InfoFormat("{0}Completed{1}", details, FormatResponse(result));

                return result;
            }
            catch (OperationCanceledException)
            {
                // This catch must stay ahead of the general one. OperationCanceledException
                // derives from Exception, so otherwise cancellations would be logged as errors.
                logger.InfoFormat("Canceled processing{0}", details);
                throw;
            }
            catch (Exception ex)
            {
                logger.ErrorFormat(ex, "Error while processing{0}", details);
                throw;
            }
        }

        /// <summary>
        /// Unit gives null, so no response text is added. Primitives such as int give a bare value,
        /// so 5 gives " -&gt; 5". Anything else gives the type name and object details. String is
        /// not primitive, so it takes the last form.
        /// </summary>
        private static string FormatResponse(TResponse result)
        {
            if (result is Unit)
            {
                return null;
            }

            if (typeof(TResponse).IsPrimitive)
            {
                return $" -> {result}";
            }

            return $" -> {TypeName.For(typeof(TResponse))} {ObjectDetails.For(result, null)}";
        }

    }
}
