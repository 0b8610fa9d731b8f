using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Represents a main menu component that provides menu and menu items for optional start page.
/// </summary>
public partial class MainMenu : RazorComponent
{
    /// <summary>
    /// Gets or sets the title displayed prominently at the top of the menu
    /// </summary>
    [Parameter]
    public string? Title { get; set; }
}
