namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Direction of a layout; its attribute text is the lower-case name (EnumEx.ToAttribute).
/// </summary>
public enum Orientation
{
  Horizontal,
  Vertical
}
