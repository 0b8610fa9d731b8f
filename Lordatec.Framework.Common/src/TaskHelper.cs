/*
 * Sends every delay through a delegate that can be replaced, so callers can swap the real timer
 * for another function. All Delay overloads end in the int/CancellationToken overload, which calls
 * whatever delegate is current. The TimeSpan overloads first cut the span down to whole
 * milliseconds.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Lordatec.Framework.Common
{
  public static class TaskHelper
  {
    /// <summary>
    /// This is shared static state. A SetDelayFunc call changes delays for every caller in the
    /// process until ResetDelayFunc puts Task.Delay back.
    /// </summary>
    private static Func<int, CancellationToken, Task> _delay = Task.Delay;

    public static void SetDelayFunc(Func<int, CancellationToken, Task> func)
    {
      _delay = func;
    }

    public static void ResetDelayFunc()
    {
      _delay = Task.Delay;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task Delay(TimeSpan delay)
    {
      // The cast truncates. A span of 1.9 ms becomes a 1 ms delay.
      return Delay((int) delay.TotalMilliseconds, CancellationToken.None);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task Delay(TimeSpan delay, CancellationToken cancellationToken)
    {
      return Delay((int) delay.TotalMilliseconds, cancellationToken);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task Delay(int millisecondsDelay)
    {
      return Delay(millisecondsDelay, CancellationToken.None);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Task Delay(int millisecondsDelay, CancellationToken cancellationToken)
    {
      return _delay(millisecondsDelay, cancellationToken);
    }
  }
}
