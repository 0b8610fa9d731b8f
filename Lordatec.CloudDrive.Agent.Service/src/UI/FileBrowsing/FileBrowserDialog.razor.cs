/*
 * Backs a modal file or folder picker. The parent supplies the file system and title, and binds
 * SelectedPath, IsOpen and Bounds two ways; the component keeps its own selection in _selectedItem
 * and _selectedPath. At initialization it takes the first root item as the fallback selection, and
 * each parameter update resolves the incoming path to an item, using that root when the lookup
 * yields nothing. Picking an item reports the new path at once, while Select and Cancel report the
 * final path or null through SelectedPathChanged and then close through IsOpenChanged. Folder
 * creation goes through the embedded FileBrowser, and failures are shown in an error dialog.
 */
using Lordatec.CloudDrive.Agent.Service.OS.FileSystem;
using Lordatec.Framework;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;

namespace Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;

public partial class FileBrowserDialog : RazorComponent
{
    private static ITranslateString Nls => Tr<FileBrowserDialog>.Nls;

    [Inject]
    private DialogQueue ShowDialogs { get; set; }

    [Parameter]
    [EditorRequired]
    public required IFileSystem FileSystem { get; set; }

    [Parameter]
    [EditorRequired]
    public required string Title { get; set; }

    [Parameter]
    public string SelectButtonLabel { get; set; } = Nls["Select"];

    [Parameter]
    public string SelectedPath { get; set; }

    [Parameter]
    public EventCallback<string> SelectedPathChanged { get; set; }

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter]
    public bool IsDirectoryPicker { get; set; }

    [Parameter]
    public Rectangle Bounds { get; set; }

    [Parameter]
    public EventCallback<Rectangle> BoundsChanged { get; set; }

    private FileBrowser _fileBrowser;
    private FileSystemItem _selectedItem;
    private FileSystemItem _defaultItem;
    private string _selectedPath;
    private bool _initialized = false;
    /// <summary>
    /// Last SelectedPath value received from the parent, so a re-render with an unchanged parameter
    /// does not overwrite a selection made inside the dialog.
    /// </summary>
    private string _previousSelectedPathParam = null;
    private bool _creatingFolder = false;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // Get the drive letter or '/' root folder
        _defaultItem = await FileSystem.EnumerateRootItemsAsync().FirstAsync();

        _initialized = true;
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        if (SelectedPath != _previousSelectedPathParam)
        {
            _selectedPath = SelectedPath;
            _previousSelectedPathParam = SelectedPath;
        }

        // When the lookup yields null, the first root item is used; the parameter is then
        // rewritten with the item's full name so both copies agree.
        _selectedItem = LocalFileSystem.GetItemFor(_selectedPath) ?? _defaultItem;
        SelectedPath = _selectedPath = _selectedItem.FullName;
    }



    private async Task Close()
    {
        if (!IsOpen)
            return;

        // Returning early when already closed keeps IsOpenChanged from firing a second time.
        IsOpen = false;
        await IsOpenChanged.InvokeAsync(false);
    }

    private async Task Select()
    {
        SelectedPath = _selectedPath = _selectedItem.FullName;
        await SelectedPathChanged.InvokeAsync(_selectedPath);
        await Close();
    }

    private async Task Cancel()
    {
        SelectedPath = _selectedPath = null;
        await SelectedPathChanged.InvokeAsync(null);
        await Close();
    }

    private Task OnSelectedItemChanged(FileSystemItem item)
    {
        _selectedItem = item;
        SelectedPath = _selectedPath = item.FullName;
        return SelectedPathChanged.InvokeAsync(SelectedPath);
    }

    private void StartCreateFolder()
    {
        _creatingFolder = true;
    }

    private void CancelCreateFolder()
    {
        _creatingFolder = false;
    }

    private async Task CreateFolder(string folderName)
    {
        // Cleared before the attempt so the create-folder state ends whether creation succeeds or
        // throws.
        _creatingFolder = false;

        try
        {
            Framework.Check.State(_fileBrowser != null, "_fileBrowser != null");
            await _fileBrowser.CreateFolderAsync(folderName);
        }
        catch (Exception ex)
        {
            // The exception message is passed only as technical details beneath the translated
            // explanation.
            await ((IShowDialogs)ShowDialogs).Error(Nls["Folder creation failed"], Nls["An error occurred while creating the folder. You may not have write authorization. Try creating the folder using Windows Explorer."], Nls["Ok"], technicalDetails: ex.Message);
        }
    }


    private string CurrentFolderPath => _fileBrowser?.CurrentFolder.FullName;

    /// <summary>
    /// In directory-picking mode the listing is restricted to folders.
    /// </summary>
    private FileSystemItemTypes ItemTypes => IsDirectoryPicker
        ? FileSystemItemTypes.FoldersOnly
        : FileSystemItemTypes.All;
}
