namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// On WASM devices, we can't find out where a file was loaded from
  /// and we can't re-open that file either.
  /// But a <see cref="IBrowserFile"/> can be read and sent as byte-stream to the API
  /// where the file then is persisted.
  /// On the other hand no directory with other files can be read.
  ///
  /// Combination of both files as byte-stream to the API and the constraint
  /// to not be able to open directories, <see cref="IShowBrowserFileDialogs"/> is defined.
  /// </summary>
  public interface IShowBrowserFileDialogs
  {
    /// <summary>
    /// Shows a dialog to open on or multiple files.
    /// </summary>
    /// <param name="options">Dialog options</param>
    /// <returns>Selected files</returns>
    Task<BrowserFile[]?> ShowOpenFileDialog(OpenFileOptions options);

    /// <summary>
    /// Shows file dialog to select a single file.
    /// </summary>
    /// <param name="filter">Filter</param>
    /// <returns>A browser file.</returns>
    async Task<BrowserFile?> OpenSingleFile(string? filter = null)
    {
      // When nothing is selected, the dialog returns null or an empty array, and both give null
      // here.
      var openResult = await ShowOpenFileDialog(new(FolderOnly: false, Multiple: false, filter));
      return openResult?.FirstOrDefault();
    }

    /// <summary>
    /// Shows a file dialog to select multiple files.
    /// </summary>
    /// <param name="filter">Filter</param>
    /// <returns>An array of browser files.</returns>
    async Task<BrowserFile[]> OpenMultipleFiles(string filter)
    {
      // Turns null into an empty array, so callers never receive null.
      return await ShowOpenFileDialog(new(FolderOnly: false, Multiple: true, filter)) ?? Array.Empty<BrowserFile>();
    }

    /// <summary>
    /// Shows file dialog to select a folder.
    /// </summary>
    /// <returns>An array of browser files</returns>
    async Task<BrowserFile[]?> OpenFolder()
    {
      // Can return null when nothing is selected.
      return await ShowOpenFileDialog(new(FolderOnly: true));
    }

    /// <summary>
    /// Dialog options.
    /// </summary>
    public record OpenFileOptions(bool FolderOnly, bool Multiple = false, string? Filter = null)
    {
    }
  }
}
