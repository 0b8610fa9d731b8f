/*
 * Logs each exception passed by the handler that ConnectUnhandledExceptionLogger installs, at
 * error level, and always returns true.
 */
using Microsoft.Extensions.Logging;

namespace Lordatec.CloudDrive.Agent.Common.Logging;

public sealed class UnhandledExceptionLogger
{
    private readonly ILogger<UnhandledExceptionLogger> _logger;

    public UnhandledExceptionLogger(ILogger<UnhandledExceptionLogger> logger)
    {
        _logger = logger;
    }

    public bool OnUnhandledException(System.Exception exception)
    {
        _logger.Error("Unhandled exception occurred!", exception);
        return true;
    }
}
