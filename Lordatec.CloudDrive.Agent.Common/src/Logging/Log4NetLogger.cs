using System;
using System.Globalization;
using System.Reflection;
using Lordatec.Framework.Common.Logging;

namespace Lordatec.CloudDrive.Agent.Common.Logging;

/// <summary>
/// Exception overloads take the exception first, unlike log4net's ILog, which takes it last.
/// </summary>
public class Log4NetLogger : ILogger
{
	/// <summary>
	/// Passed to log4net as the stack boundary type it uses to find the calling frame for location
	/// info.
	/// </summary>
	private static readonly Type DeclaringType = typeof(log4net.Core.LogImpl);
	
	private readonly log4net.ILog _log;

	/// <summary>
	/// The log4net repository comes from the assembly that invoked this constructor. The Type
	/// constructor, the factory and Log4NetLogger&lt;T&gt; all invoke it from this assembly.
	/// </summary>
	public Log4NetLogger(string name)
	{
		// this is to track the correct call of the log4net-wrapper-class
		_log = log4net.LogManager.GetLogger(Assembly.GetCallingAssembly(), name);
	}

	public Log4NetLogger(Type type) : this(TypeName.For(type))
	{ }


	public void TraceFormat(string message, params object[] args)
	{
		// ILog has no trace methods, so Level.Trace goes through Logger.Log directly.
		// SystemStringFormat formats with the invariant culture only when the event is rendered.
		// For example, 1.5 prints as "1.5" whatever the thread culture.
		_log.Logger.Log(DeclaringType, log4net.Core.Level.Trace, new log4net.Util.SystemStringFormat(CultureInfo.InvariantCulture, message, args), exception: null);
	}

	public void TraceFormat(Exception e, string message, params object[] args)
	{
		_log.Logger.Log(DeclaringType, log4net.Core.Level.Trace, new log4net.Util.SystemStringFormat(CultureInfo.InvariantCulture, message, args), e);
	}

	public void Debug(string message)
	{
		// The message is logged as is, without being treated as a format string.
		_log.Logger.Log(DeclaringType, log4net.Core.Level.Debug, message, exception: null);
	}

	public void Debug(string message, Exception e)
	{
		_log.Debug(message, e);
	}

	/// <summary>
	/// Debugs the format.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="args">The args.</param>
	public void DebugFormat(string message, params object[] args)
	{
		_log.DebugFormat(message, args);
	}

	public void DebugFormat(Exception e, string message, params object[] args)
	{
		// Logger.Log checks the level first, so arguments are not formatted when Debug is
		// disabled.
		_log.Logger.Log(DeclaringType, log4net.Core.Level.Debug, new log4net.Util.SystemStringFormat(CultureInfo.InvariantCulture, message, args), e);
	}

	public void Info(string message)
	{
		_log.Info(message);
	}

	public void Info(string message, Exception e)
	{
		_log.Info(message, e);
	}

	/// <summary>
	/// Infoes the format.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="args">The args.</param>
	public void InfoFormat(string message, params object[] args)
	{
		_log.InfoFormat(message, args);
	}

	public void InfoFormat(Exception e, string message, params object[] args)
	{
		_log.Logger.Log(DeclaringType, log4net.Core.Level.Info, new log4net.Util.SystemStringFormat(CultureInfo.InvariantCulture, message, args), e);
	}

	public void Warn(string message)
	{
		_log.Warn(message);
	}

	public void Warn(string message, Exception e)
	{
		_log.Warn(message, e);
	}

	/// <summary>
	/// Warns the format.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="args">The args.</param>
	public void WarnFormat(string message, params object[] args)
	{
		_log.WarnFormat(message, args);
	}

	public void WarnFormat(Exception e, string message, params object[] args)
	{
		_log.Logger.Log(DeclaringType, log4net.Core.Level.Warn, new log4net.Util.SystemStringFormat(CultureInfo.InvariantCulture, message, args), e);
	}

	public void Error(string message)
	{
		_log.Error(message);
	}

	public void Error(string message, Exception e)
	{
		_log.Error(message, e);
	}

	/// <summary>
	/// Errors the format.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="args">The args.</param>
	public void ErrorFormat(string message, params object[] args)
	{
		_log.ErrorFormat(message, args);
	}

	public void ErrorFormat(Exception e, string message, params object[] args)
	{
		_log.Logger.Log(DeclaringType, log4net.Core.Level.Error, new log4net.Util.SystemStringFormat(CultureInfo.InvariantCulture, message, args), e);
	}

	/// <summary>
	/// Fatals the format.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="args">The args.</param>
	public void FatalFormat(string message, params object[] args)
	{
		// ILog's FatalFormat has no exception overload, so both Fatal variants use Logger.Log with
		// the same invariant formatting.
		_log.Logger.Log(DeclaringType, log4net.Core.Level.Fatal, new log4net.Util.SystemStringFormat(CultureInfo.InvariantCulture, message, args), exception: null);
	}

	public void FatalFormat(Exception e, string message, params object[] args)
	{
		_log.Logger.Log(DeclaringType, log4net.Core.Level.Fatal, new log4net.Util.SystemStringFormat(CultureInfo.InvariantCulture, message, args), e);
	}

	/// <summary>
	/// Gets a value indicating whether this instance is trace enabled.
	/// </summary>
	/// <value>
	/// 	<c>true</c> if this instance is trace enabled; otherwise, <c>false</c>.
	/// </value>
	public bool IsTraceEnabled => _log.Logger.IsEnabledFor(log4net.Core.Level.Trace);

	/// <summary>
	/// Gets a value indicating whether this instance is debug enabled.
	/// </summary>
	/// <value>
	/// 	<c>true</c> if this instance is debug enabled; otherwise, <c>false</c>.
	/// </value>
	public bool IsDebugEnabled => _log.IsDebugEnabled;

	/// <summary>
	/// Gets a value indicating whether this instance is info enabled.
	/// </summary>
	/// <value><c>true</c> if this instance is info enabled; otherwise, <c>false</c>.</value>
	public bool IsInfoEnabled => _log.IsInfoEnabled;

	/// <summary>
	/// Gets a value indicating whether this instance is warn enabled.
	/// </summary>
	/// <value><c>true</c> if this instance is warn enabled; otherwise, <c>false</c>.</value>
	public bool IsWarnEnabled => _log.IsWarnEnabled;

	/// <summary>
	/// Gets a value indicating whether this instance is error enabled.
	/// </summary>
	/// <value><c>true</c> if this instance is error enabled; otherwise, <c>false</c>.</value>
	public bool IsErrorEnabled => _log.IsErrorEnabled;

	/// <summary>
	/// Gets a value indicating whether this instance is fatal enabled.
	/// </summary>
	/// <value><c>true</c> if this instance is fatal enabled; otherwise, <c>false</c>.</value>
	public bool IsFatalEnabled => _log.IsFatalEnabled;
}
