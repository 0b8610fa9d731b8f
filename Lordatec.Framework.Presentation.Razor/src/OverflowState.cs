namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Sides at which the content overflows its container.
/// </summary>
[Flags]
public enum OverflowState
{
  None = 0,
  Top = 1,
  Right = 2,
  Bottom = 4,
  Left = 8
}
