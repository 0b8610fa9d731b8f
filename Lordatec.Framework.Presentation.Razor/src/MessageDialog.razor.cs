using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Represents a dialog that displays a message.
/// </summary>
public partial class MessageDialog : RazorComponent
{
    /// <summary>
    /// Created lazily on first access to Nls and then reused for the lifetime of the component.
    /// </summary>
    private ITranslateString? _nls;
    /// <summary>
    /// Gets or sets the title of the dialog.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Title { get; set; }

    /// <summary>
    /// Gets or sets the message that will be displayed in the dialog.
    /// </summary>
    [Parameter, EditorRequired]
    public required RenderFragment Message { get; set; }

    /// <summary>
    /// Gets or sets the name of the icon that will be displayed in the dialog.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Icon { get; set; }

    /// <summary>
    /// Gets or sets the buttons that will be displayed in the dialog.
    /// </summary>
    [Parameter, EditorRequired]
    public required RenderFragment Buttons { get; set; }

    /// <summary>
    /// Gets or sets the common description that will be displayed in the dialog.
    /// </summary>
    [Parameter]
    public string? CommonDescription { get; set; }

    /// <summary>
    /// If this dialog should be used either as a window, that blocks further
    /// interaction or not
    /// </summary>
    [Parameter]
    public bool IsModal { get; set; } = true;
    
    /// <summary>
    /// Gets or sets the hint that will be displayed in the dialog.
    /// </summary>
    [Parameter]
    public string? Hint { get; set; }

        /// <summary>
        /// Gets or sets the technical details that will be displayed in the dialog.
        /// </summary>
    [Parameter]
    public string? TechnicalDetails { get; set; }

    /// <summary>
    /// Gets or sets whether the dialog is busy.
    /// </summary>
    [Parameter]
    public bool IsBusy { get; set; }

    /// <summary>
    /// Gets or sets the busy description that will be displayed in the busy indicator.
    /// </summary>
    [Parameter]
    public string? BusyDescription { get; set; }

    /// <summary>
    /// Gets or sets the event callback for closing the dialog.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Gets or sets the minimum size of the dialog.
    /// </summary>
    [Parameter]
    public DialogSize? MinSize { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the dialog is draggable.
    /// </summary>
    [Parameter]
    public bool IsDraggable { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether to hide the close button of the dialog.
    /// </summary>
    [Parameter]
    public bool HideCloseButton { get; set; } = true;

    /// <summary>
    /// Gets the translation string for the dialog.
    /// </summary>
    protected ITranslateString Nls => _nls ??= (ITranslateString)TranslatorRegistry.Creator.Invoke(GetType());
}
