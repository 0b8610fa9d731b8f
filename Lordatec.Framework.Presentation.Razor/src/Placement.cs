namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Side of the target element where a flyout opens; its attribute text is the lower-case name
/// (EnumEx.ToAttribute), e.g. "bottom".
/// </summary>
public enum Placement
{
  Top,
  Right,
  Bottom,
  Left
}
