namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Represents a container that displays menu items, allowing for navigation between different sections of content.
/// </summary>
public partial class Menu : RazorComponent
{
    /// <summary>
    /// Gets or sets the number of columns used to display the element.
    /// </summary>
    [Parameter]
    public ushort? Columns { get; set; }

}
