namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// Arguments to open a file dialog.
  /// </summary>
  public class OpenFileDialogArguments
  {
    /// <summary>
    /// Determines whether to return a list with more than one file.
    /// </summary>
    public bool MultiSelect { get; init; }

    /// <summary>
    /// Language dependent filter. Sample:
    /// EN: "Select an image|*.jpg;*.jpeg"
    /// DE: "Bildauswählen|*.jpg;*.jpeg"
    /// </summary>
    public string? Filter { get; init; }

    /// <summary>
    /// Root directory of the dialog. Files are not filtered
    /// by this argum.
    /// </summary>
    public string DefaultPath { get; init; } = string.Empty;

    /// <summary>
    /// Title shown on title bar if the dialog is appended
    /// to an existing window.
    /// </summary>
    public string? Title { get; init; }
  }
}
