/*
 * Lets code outside the component tree open a folder picker and await the chosen path. At
 * initialization the host registers SelectDirectory with the injected ShowFolderBrowser, and each
 * call opens the dialog and returns a task. That task completes when the dialog reports itself
 * closed, with whatever path is held at that moment, or with null if the host is disposed first.
 * Only one request may be pending at a time.
 */
using Lordatec.CloudDrive.Agent.Service.OS.FileSystem;
using Lordatec.Framework;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;

namespace Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

/// <summary>
/// A component used in combination with the ShowFolderBrowser class.
/// Instantiate it somewhere in the Component tree.
/// It registers itself with the ShowFolderBrowser service so that
/// non-component code can open the folder browser dialog.
/// </summary>
public partial class FolderBrowserHost : IDisposable
{
    private static ITranslateString Nls => Tr<FolderBrowserHost>.Nls;

    [Inject]
    private ShowFolderBrowser ShowBrowser { get; set; }
    private readonly IFileSystem _fileSystem = new LocalFileSystem();
    private string _selectedPath;
    /// <summary>
    /// Initial dialog position and size, kept across openings.
    /// </summary>
    private Rectangle _bounds = new Rectangle(100, 100, 1000, 640);
    private TaskCompletionSource<string> _selectCompletionSource;

    public bool IsOpen { get; private set; } = false;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        ShowBrowser.RegisterCallback(SelectDirectory);
    }

    private Task<string> SelectDirectory(string initialPath)
    {
        Check.State(_selectCompletionSource == null, "Only one folder browser dialog can be open at a time!");
        _selectCompletionSource = new TaskCompletionSource<string>();
        _selectedPath = initialPath;
        IsOpen = true;
        // Requests a render so the opened dialog appears.
        StateHasChanged();
        return _selectCompletionSource.Task;
    }
    void IDisposable.Dispose()
    {
        ShowBrowser.DeregisterCallback();
        // A caller still waiting when the host goes away receives null.
        _selectCompletionSource?.SetResult(null);
        _selectCompletionSource = null;
    }

    private void OnOpenChanged(bool isOpen)
    {
        IsOpen = isOpen;
        if (!IsOpen)
        {
            _selectCompletionSource?.SetResult(_selectedPath);
            // Clearing the source lets the next SelectDirectory call pass its one-at-a-time check.
            _selectCompletionSource = null;
        }
    }
}
