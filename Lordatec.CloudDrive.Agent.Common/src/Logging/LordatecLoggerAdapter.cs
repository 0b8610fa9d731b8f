/*
 * Lets code that writes to Microsoft.Extensions.Logging send its entries to a Lordatec ILogger.
 * Log maps each Microsoft level to the matching legacy level, with Critical going to Fatal.
 * IsEnabled answers from the same legacy flags, so both agree on what gets written. Each entry's
 * text becomes "[event id] message", and scopes are not tracked.
 */
using System;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Lordatec.CloudDrive.Agent.Common.Logging;

/// <summary>
/// Adapts Lordatec legacy ILogger to Microsoft.Extensions.Logging.ILogger
/// </summary>
public sealed class LordatecLoggerAdapter : Microsoft.Extensions.Logging.ILogger
{
	private readonly Lordatec.Framework.Common.Logging.ILogger _logger;

	public LordatecLoggerAdapter(Lordatec.Framework.Common.Logging.ILogger logger)
	{
		_logger = logger;
	}

	void Microsoft.Extensions.Logging.ILogger.Log<TState>(
		Microsoft.Extensions.Logging.LogLevel logLevel,
		EventId eventId,
		TState state,
		Exception? exception,
		Func<TState, Exception?, string> formatter)
	{
		// Each case checks the legacy level flag before calling formatter, so the message is built
		// only when it will be written. When an exception is present, it selects the overload that
		// attaches it to the entry.
		switch (logLevel) {
		case Microsoft.Extensions.Logging.LogLevel.Trace:
			if (_logger.IsTraceEnabled) {
				if (exception is { }) {
					// The formatted text is passed as an argument, not as the format string, so
					// braces in it stay literal. For event id 42 and the message "Sync started",
					// the entry reads "[42] Sync started".
					_logger.TraceFormat(exception, "[{0}] {1}", eventId.Id, formatter(state, exception));
				}
				else {
					_logger.TraceFormat("[{0}] {1}", eventId.Id, formatter(state, null));
				}
			}
			return;

		case Microsoft.Extensions.Logging.LogLevel.Debug:
			if (_logger.IsDebugEnabled) {
				if (exception is { }) {
					_logger.DebugFormat(exception, "[{0}] {1}", eventId.Id, formatter(state, exception));
				}
				else {
					_logger.DebugFormat("[{0}] {1}", eventId.Id, formatter(state, null));
				}
			}
			return;

		case Microsoft.Extensions.Logging.LogLevel.Information:
			if (_logger.IsInfoEnabled) {
				if (exception is { }) {
					_logger.InfoFormat(exception, "[{0}] {1}", eventId.Id, formatter(state, exception));
				}
				else {
					_logger.InfoFormat("[{0}] {1}", eventId.Id, formatter(state, null));
				}
			}
			return;

		case Microsoft.Extensions.Logging.LogLevel.Warning:
			if (_logger.IsWarnEnabled) {
				if (exception is { }) {
					_logger.WarnFormat(exception, "[{0}] {1}", eventId.Id, formatter(state, exception));
				}
				else {
					_logger.WarnFormat("[{0}] {1}", eventId.Id, formatter(state, null));
				}
			}
			return;

		case Microsoft.Extensions.Logging.LogLevel.Error:
			if (_logger.IsErrorEnabled) {
				if (exception is { }) {
					_logger.ErrorFormat(exception, "[{0}] {1}", eventId.Id, formatter(state, exception));
				}
				else {
					_logger.ErrorFormat("[{0}] {1}", eventId.Id, formatter(state, null));
				}
			}
			return;

		case Microsoft.Extensions.Logging.LogLevel.Critical:
			if (_logger.IsFatalEnabled) {
				if (exception is { }) {
					_logger.FatalFormat(exception, "[{0}] {1}", eventId.Id, formatter(state, exception));
				}
				else {
					_logger.FatalFormat("[{0}] {1}", eventId.Id, formatter(state, null));
				}
			}
			return;

		case Microsoft.Extensions.Logging.LogLevel.None:   // Disables logging when called for a specific cat
			return;

		// Values outside the enum's defined members end up here and throw.
		default:
			throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null);
		}
	}

	bool Microsoft.Extensions.Logging.ILogger.IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
	{
		// Reports the same per-level flags that Log checks, and false for None, so callers that
		// test first skip exactly the entries Log would drop.
		return logLevel switch {
			Microsoft.Extensions.Logging.LogLevel.Trace => _logger.IsTraceEnabled,
			Microsoft.Extensions.Logging.LogLevel.Debug => _logger.IsDebugEnabled,
			Microsoft.Extensions.Logging.LogLevel.Information => _logger.IsInfoEnabled,
			Microsoft.Extensions.Logging.LogLevel.Warning => _logger.IsWarnEnabled,
			Microsoft.Extensions.Logging.LogLevel.Error => _logger.IsErrorEnabled,
			Microsoft.Extensions.Logging.LogLevel.Critical => _logger.IsFatalEnabled,
			Microsoft.Extensions.Logging.LogLevel.None => false,
			_ => throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null)
		};
	}

	IDisposable Microsoft.Extensions.Logging.ILogger.BeginScope<TState>(TState state)
	{
		// Scopes add no data to entries; the returned disposable wraps an empty action.
		return new AnonymousDisposable(() => { });
	}
}
