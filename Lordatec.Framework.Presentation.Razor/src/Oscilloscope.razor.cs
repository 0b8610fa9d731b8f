namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Represents an oscilloscope component that displays its child content.
/// </summary>
public partial class Oscilloscope : RazorComponent
{
}
