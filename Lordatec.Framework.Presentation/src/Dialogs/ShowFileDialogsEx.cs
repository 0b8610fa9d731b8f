namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// Helper method for easier use of <see cref="IShowFileDialogs"/>.
  /// </summary>
  public static class ShowFileDialogsEx
  {
    /// <summary>
    /// Show a dialog to select a single file.
    /// </summary>
    /// <param name="fileDialogs">Instance of <see cref="IShowFileDialogs"/></param>
    /// <param name="filter">Language dependent filter string</param>
    /// <param name="defaultPath">Root directory of the dialog</param>
    /// <param name="selectedFile">If user selected an item and clicked OK, this returns the selected file or directory.</param>
    /// <returns>True, if a file or directory is selected.</returns>
    public static bool OpenSingleFile(this IShowFileDialogs fileDialogs, string? filter, string? defaultPath, out FileInfo? selectedFile)
    {
      Check.ArgumentNotNull(fileDialogs, nameof(fileDialogs));

      // Runs synchronously; the dialog blocks until the user closes it.
      var files = fileDialogs.ShowOpenDialog(new OpenFileDialogArguments
      {
        MultiSelect = false,
        Filter = filter,
        DefaultPath = defaultPath ?? string.Empty
      });

      // Cancelling and an empty selection are treated the same way: false with a null out value.
      if (files == null || files.Length == 0)
      {
        selectedFile = null;
        return false;
      }

      // Only the first entry is used; any further entries are ignored.
      selectedFile = files[0];
      return true;
    }

    /// <summary>
    /// Show a dialog to select a single file.
    /// </summary>
    /// <param name="fileDialogs">Instance of <see cref="IShowFileDialogs"/></param>
    /// <param name="filter">Language dependent filter string</param>
    /// <param name="selectedFile">If user selected an item and clicked OK, this returns the selected file or directory.</param>
    /// <returns>True, if a file or directory is selected.</returns>
    public static bool OpenSingleFile(this IShowFileDialogs fileDialogs, string? filter, out FileInfo? selectedFile)
    {
      // Uses an empty default path.
      return OpenSingleFile(fileDialogs, filter, string.Empty, out selectedFile);
    }

    /// <summary>
    /// Show a dialog to select multiple files.
    /// </summary>
    /// <param name="fileDialogs">Instance of <see cref="IShowFileDialogs"/></param>
    /// <param name="filter">Language dependent filter string</param>
    /// <param name="defaultPath">Root directory of the dialog</param>
    /// <param name="selectedFiles">If user selected items and clicked OK, this returns the selected files or directories.</param>
    /// <returns>True, if at least one file or directory is selected.</returns>
    public static bool OpenMultipleFiles(this IShowFileDialogs fileDialogs, string? filter, string? defaultPath, out IEnumerable<FileInfo>? selectedFiles)
    {
      Check.ArgumentNotNull(fileDialogs, nameof(fileDialogs));

      var files = fileDialogs.ShowOpenDialog(new OpenFileDialogArguments
      {
        MultiSelect = true,
        Filter = filter,
        DefaultPath = defaultPath ?? string.Empty
      });

      // Cancelling and an empty selection both give false with a null out value, never an empty
      // sequence.
      if (files == null || files.Length == 0)
      {
        selectedFiles = null;
        return false;
      }

      // Hands out the returned array itself as the enumerable.
      selectedFiles = files;
      return true;
    }

    /// <summary>
    /// Show a dialog to select multiple files.
    /// </summary>
    /// <param name="fileDialogs">Instance of <see cref="IShowFileDialogs"/></param>
    /// <param name="filter">Language dependent filter string</param>
    /// <param name="selectedFiles">If user selected items and clicked OK, this returns the selected the selected files or directories.</param>
    /// <returns>True, if at least one file or directory is selected.</returns>
    public static bool OpenMultipleFiles(this IShowFileDialogs fileDialogs, string? filter, out IEnumerable<FileInfo>? selectedFiles)
    {
      // Uses an empty default path.
      return OpenMultipleFiles(fileDialogs, filter, string.Empty, out selectedFiles);
    }
  }
}
