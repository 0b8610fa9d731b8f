/*
 * Log4net pattern converter that writes the current managed thread id, followed by the thread name
 * when one is set.
 */
using System.Globalization;
using log4net.Core;
using log4net.Layout.Pattern;

namespace Lordatec.CloudDrive.Agent.Common.Logging;

public sealed class ThreadIdPatternConverter : PatternLayoutConverter
{
    protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
    {
        var threadName = Thread.CurrentThread.Name;
        var id = Environment.CurrentManagedThreadId.ToString(CultureInfo.InvariantCulture);
        // For example, thread 7 named "Worker" prints "7 Worker"; an unnamed thread prints "7".
        writer.Write(string.IsNullOrWhiteSpace(threadName) ? id : id + " " + threadName);
    }
}
