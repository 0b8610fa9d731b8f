using Lordatec.Framework.Presentation.Razor;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Extensions for <see cref="AutoCompletionMode"/>.
/// </summary>
public static class AutoCompletionModeEx
{
    /// <summary>
    /// Converts the <see cref="AutoCompletionMode"/> to a HTML attribute string.
    /// </summary>
    /// <param name="completionMode">The auto-completion mode.</param>
    /// <returns>The kebab-case string.</returns>
    /// <exception cref="ArgumentOutOfRangeException">The value is not a valid value of <see cref="AutoCompletionMode"/>.</exception>
    public static string ToAttribute(this AutoCompletionMode completionMode)
    {
        // Each mode maps to a fixed kebab-case attribute value. A value outside the enum, such as
        // an unchecked cast, throws instead of producing an attribute.
        return completionMode switch
        {
            AutoCompletionMode.FirstMatch => "first-match",
            AutoCompletionMode.SingleMatch => "single-match",
            _ => throw new ArgumentOutOfRangeException(nameof(completionMode), completionMode, null),
        };
    }
}
