namespace Lordatec.CloudDrive.Agent.Common.Logging;

/// <summary>
/// A logger named after T, so the container hands each class its own (Log4NetLogger&lt;T&gt;).
/// </summary>
public interface ILogger<T> : Lordatec.Framework.Common.Logging.ILogger
{
}
