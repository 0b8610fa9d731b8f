/*
 * Wraps a System.Threading.Timer as ISystemTimer: Create starts it with the given due time and
 * period, Change reschedules it, and Dispose stops it.
 */
using System;
using System.Threading;

namespace Lordatec.CloudDrive.Agent.Common.OS;

public class StandardTimer : ISystemTimer
{
	private readonly Timer _timer;

	public static StandardTimer Create(object? context, TimerCallback callback, TimeSpan dueTime, TimeSpan period)
	{
		return new StandardTimer(callback, dueTime, period);
	}

	public static StandardTimer Create(TimerCallback callback, TimeSpan dueTime, TimeSpan period)
	{
		return new StandardTimer(callback, dueTime, period);
	}

	private StandardTimer(TimerCallback callback, TimeSpan dueTime, TimeSpan period)
	{
		// The timer is armed here, so the callback may run before Create returns. The callback
		// receives null as its state.
		_timer = new Timer(callback, state: null, dueTime, period);
	}

	public void Change(TimeSpan dueTime, TimeSpan period)
	{
		_timer.Change(dueTime, period);
	}

	public void Dispose()
	{
		_timer.Dispose();
	}
}
