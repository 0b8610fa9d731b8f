namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// How typed text is matched against the items (TextSearchModeEx.ToAttribute).
/// </summary>
public enum TextSearchMode
{
  StartsWith,
  Contains,
  StartsWithMatchCase,
  ContainsMatchCase
}
