namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Minimum size of a dialog; its attribute text is the lower-case name (EnumEx.ToAttribute).
/// </summary>
public enum DialogSize
{
  Standard,
  Medium,
  Large,
  Fit
}
