namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Which item typed text completes to (AutoCompletionModeEx.ToAttribute).
/// </summary>
public enum AutoCompletionMode
{
  FirstMatch,
  SingleMatch
}
