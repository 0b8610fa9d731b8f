using System.Diagnostics.CodeAnalysis;

namespace Lordatec.Framework.Common.Logging;

/// <summary>
/// <para>
/// The default factory for creating logger instances inherited ILogger.
/// You can use this class to redirect the default behaviour of all Lordatec.Common
/// classes.
/// </para>
/// <para>
/// The default implementation of Log4 is the following class:
/// </para>
/// <code>
/// (type) =&gt;
///	string loggerName;
///	if (!string.IsNullOrEmpty(type.FullName))
///	    loggerName = type.FullName;
///	else if (type.DeclaringType != null)
///	    loggerName = type.DeclaringType.FullName + "+" + type.Name;
///	else
///	    loggerName = type.Name;
///
///	return LogManager.GetLogger(loggerName);
/// </code>
/// </summary>
public static class LoggerFactory
{
	/// <summary>
	/// The type safe method delegate for constructing ILogger instances.
	/// </summary>
	public static Func<Type, ILogger> Log4 { get; set; } = _ => NullLogger.Instance;

	/// <summary>
	/// resets <see cref="Log4" />.
	/// </summary>
	public static void Reset()
	{
		Log4 = _ => NullLogger.Instance;
	}
}
