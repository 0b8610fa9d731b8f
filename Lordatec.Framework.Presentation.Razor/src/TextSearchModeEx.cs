/*
 * Maps a TextSearchMode to the attribute string used for text search, for example
 * ContainsMatchCase to "contains-match-case".
 */
namespace Lordatec.Framework.Presentation.Razor;

public static class TextSearchModeEx
{
    public static string ToAttribute(TextSearchMode searchMode)
    {
        // Any value outside the four named modes, such as a cast integer, throws.
        return searchMode switch
        {
            TextSearchMode.StartsWith => "starts-with",
            TextSearchMode.Contains => "contains",
            TextSearchMode.StartsWithMatchCase => "starts-with-match-case",
            TextSearchMode.ContainsMatchCase => "contains-match-case",
            _ => throw new ArgumentOutOfRangeException(nameof(searchMode), searchMode, null)
        };
    }
}
