/*
 * Provides an ILogger that discards every message: each logging method has an empty body, so calls
 * have no effect. One shared instance is handed out, and LoggerFactory returns it by default for
 * every type.
 */
namespace Lordatec.Framework.Common.Logging;

/// <summary>
/// Implementation of <see cref="ILogger" /> which does not log
/// </summary>
public sealed class NullLogger : ILogger
{
	/// <summary>
	/// Backing field of the singleton instance
	/// </summary>
	private static ILogger? _instance;

	/// <summary>
	/// The singleton instance of <see cref="NullLogger" />
	/// </summary>
	/// <returns>The singleton instance</returns>
	public static ILogger Instance
	{
		get
		{
			// The instance is created on first read and kept in the static field, so later reads
			// return that same object.
			if (_instance != null)
				return _instance;

			_instance = new NullLogger();

			return _instance;
		}
	}
	#region Implementation of BaseLogger

	/// <summary>
	/// Format overloads ignore both the message and its arguments, so no formatting is done and a
	/// malformed format string raises nothing.
	/// </summary>
	public void TraceFormat(string message, params object[] args)
	{
	}

	public void TraceFormat(Exception e, string message, params object[] args)
	{
	}

	public void Debug(string message)
	{
	}

	public void Debug(string message, Exception e)
	{
	}

	public void DebugFormat(string message, params object[] args)
	{
	}

	public void DebugFormat(Exception e, string message, params object[] args)
	{
	}

	public void Info(string message)
	{
	}

	public void Info(string message, Exception e)
	{
	}

	public void InfoFormat(string message, params object[] args)
	{
	}

	public void InfoFormat(Exception e, string message, params object[] args)
	{
	}

	public void Warn(string message)
	{
	}

	public void Warn(string message, Exception e)
	{
	}

	public void WarnFormat(string message, params object[] args)
	{
	}

	public void WarnFormat(Exception e, string message, params object[] args)
	{
	}

	public void Error(string message)
	{
	}

	public void Error(string message, Exception e)
	{
	}

	public void ErrorFormat(string message, params object[] args)
	{
	}

	public void ErrorFormat(Exception e, string message, params object[] args)
	{
	}

	public void FatalFormat(string message, params object[] args)
	{
	}

	public void FatalFormat(Exception e, string message, params object[] args)
	{
	}

	/// <summary>
	/// Every level reports itself enabled, so callers that check these flags before building a
	/// message still build it, and the empty methods then drop it.
	/// </summary>
	public bool IsTraceEnabled => true;

	public bool IsDebugEnabled => true;

	public bool IsInfoEnabled => true;

	public bool IsWarnEnabled => true;

	public bool IsErrorEnabled => true;

	public bool IsFatalEnabled => true;

	#endregion
}
