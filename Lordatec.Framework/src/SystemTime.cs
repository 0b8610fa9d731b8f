using System;
using Lordatec.Framework;

namespace Lordatec.Framework;

/// <summary>
/// Tests can replace the time sources. The delegates are process-wide statics, so call Reset after
/// each test.
/// </summary>
public static class SystemTime
{
    /// <summary>
    ///     Gets/Sets a function which returns the current local time.
    /// </summary>
    public static Func<DateTime> Now { get; set; } = () => DateTime.Now;

    /// <summary>
    ///     Gets/Sets a function which returns the current UTC time.
    /// </summary>
    public static Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;

    /// <summary>
    /// This goes through Now, so replacing Now also changes Today.
    /// </summary>
    public static DateTime Today => Now().Date;

    /// <summary>
    ///     Resets the Now and UtcNow fields to their default value
    /// </summary>
    public static void Reset()
    {
        Now = () => DateTime.Now;
        UtcNow = () => DateTime.UtcNow;
    }
}
