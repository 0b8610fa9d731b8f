using Lordatec.Framework;
using Lordatec.Framework.Presentation.Dialogs;

namespace Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

/// <summary>
/// Opens the folder browser dialog of the <see cref="FolderBrowserHost"/> registered in the circuit.
/// </summary>
public sealed class ShowFolderBrowser : IShowFolderBrowser
{
    private Func<string, Task<string>>? _selectDirectory;

    public void RegisterCallback(Func<string, Task<string>> selectDirectory)
    {
        _selectDirectory = selectDirectory;
    }

    public void DeregisterCallback()
    {
        _selectDirectory = null;
    }

    public Task<string?> ShowFolderBrowserAsync(string? initialPath = null)
    {
        Check.State(_selectDirectory != null, "No FolderBrowserHost is rendered");
        return _selectDirectory(initialPath!)!;
    }
}
