namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Represents an item in a menu
/// </summary>
public partial class MenuItem : ClickTarget
{
    /// <summary>
    /// Gets or sets the icon for the item. This should be a valid CSS class name
    /// </summary>
    [Parameter]
    public string? Icon { get; set; }

    /// <summary>
    /// Gets or sets the content that is shown as details of an item.
    /// This should be a short description of the action.
    /// </summary>
    [Parameter]
    public RenderFragment? Details { get; set; }
}
