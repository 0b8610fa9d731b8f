/*
 * Logger named after TOwner that can be built without arguments, so it can be injected as
 * ILogger<TOwner>.
 */
using Lordatec.Framework.Common.Logging;

namespace Lordatec.CloudDrive.Agent.Common.Logging;

public sealed class Log4NetLogger<TOwner> : Log4NetLogger, ILogger<TOwner>
{
	public Log4NetLogger() : base(typeof(TOwner))
	{ }
}
