/*
 * Hands out Log4NetLogger instances cached in two separate thread-safe dictionaries, one keyed by
 * type and one by name, so repeated requests for the same key return the same logger.
 */
using System;
using System.Collections.Concurrent;
using Lordatec.Framework.Common.Logging;

namespace Lordatec.CloudDrive.Agent.Common.Logging;

public sealed class Log4NetLoggerFactory : ILoggerFactory
{
	private readonly ConcurrentDictionary<Type, ILogger> _typeCache = new();
	private readonly ConcurrentDictionary<string, ILogger> _nameCache = new();

	public ILogger Create(Type type)
	{
		return _typeCache.GetOrAdd(type, t => new Log4NetLogger(t));
	}

	public ILogger Create(string name)
	{
		return _nameCache.GetOrAdd(name, n => new Log4NetLogger(TypeName.RemoveSuperfluousNamespaces(n)));
	}
}
