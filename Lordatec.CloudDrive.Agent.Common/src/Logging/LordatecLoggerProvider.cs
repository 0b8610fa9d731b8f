/*
 * Serves Microsoft logging categories by asking the Lordatec factory for a logger under the
 * category name and wrapping it in a new LordatecLoggerAdapter on every call.
 */
using Lordatec.Framework.Common.Logging;

namespace Lordatec.CloudDrive.Agent.Common.Logging;

public sealed class LordatecLoggerProvider : Microsoft.Extensions.Logging.ILoggerProvider
{
	private readonly ILoggerFactory _loggerFactory;

	public LordatecLoggerProvider(ILoggerFactory loggerFactory)
	{
		_loggerFactory = loggerFactory;
	}

	public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
	{
		return new LordatecLoggerAdapter(_loggerFactory.Create(categoryName));
	}

	public void Dispose()
	{
	}
}
