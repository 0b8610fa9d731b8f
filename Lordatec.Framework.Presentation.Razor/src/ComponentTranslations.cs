namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Contains translations for components.
/// </summary>
public sealed class ComponentTranslations
{
    /// <summary>
    /// The tooltip for the dialog close button.
    /// </summary>
    /// <remarks>
    /// Falls back to the default "Close" tooltip.
    /// </remarks>
    public string? CloseButtonTooltip { get; set; }

    /// <summary>
    /// The Tooltip for the overflow indicator.
    /// </summary>
    /// <remarks>
    /// Defaults to "Show more".
    /// </remarks>
    public string? OverflowButtonTooltip { get; set; }

    /// <summary>
    /// The accessibility text in case no indicator is set.
    /// </summary>
    /// <remarks>
    /// Defaults to "Busy".
    /// </remarks>
    public string? BusyFallbackText { get; set; }

    /// <summary>
    /// The string "Week" used in the calendar view of <see cref="DateField" />.
    /// </summary>
    public string Week { get; set; } = "Week";

    /// <summary>
    /// The string "Calendar" used in the calendar view of <see cref="DateField" />.
    /// </summary>
    public string Calendar { get; set; } = "Calendar";

    /// <summary>
    /// The string "Clear" used in the calendar view of <see cref="DateField" />.
    /// </summary>
    public string Clear { get; set; } = "Clear";

    /// <summary>
    /// The string "Today" used in the calendar view of <see cref="DateField" />.
    /// </summary>
    public string Today { get; set; } = "Today";

    /// <summary>
    /// The string "Cancel" used in the calendar view of <see cref="DateField" />.
    /// </summary>
    public string Cancel { get; set; } = "Cancel";
}
