namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Alignment of a column's cells; its attribute text is the lower-case name (EnumEx.ToAttribute).
/// </summary>
public enum DataColumnAlignment
{
  Start,
  Center,
  End
}
