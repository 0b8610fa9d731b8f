/*
 * Drives a two-page restore wizard. It starts on the checks page. Next creates the
 * target-directory page on first use and reuses it afterwards, and Back returns to the checks
 * page. StartRestore checks the chosen directory before sending a StartRestoreRequest through the
 * sender. The CurrentPage setter moves this model's change subscription to the new page, so edits
 * on the visible page notify this model's own listeners.
 */
namespace Lordatec.CloudDrive.Agent.Service.Restore.Wizard;

public sealed class RestoreWizardModel : DataModel
{
    readonly String _currentDbPath;
    readonly ISender _sender;
    readonly Action _onClose;
    readonly Action<String>? _ensureDirectory;
    readonly ChecksBeforeDownloadModel _checksBeforeDownload = new();

    SelectTargetDirectoryModel? _selectTargetDirectory;
    IRestoreWizardPageModel _currentPage;

    public RestoreWizardModel(String currentDbPath, ISender sender, Action onClose, Action<String>? ensureDirectory = null)
    {
        _currentDbPath = currentDbPath;
        _sender = sender;
        _onClose = onClose;
        _currentPage = _checksBeforeDownload;
        _ensureDirectory = ensureDirectory;
        // The constructor assigns the field directly, bypassing the setter, so it must subscribe
        // to the first page itself.
        SubscribeChanged(_currentPage);
        StartChangeTracking();
    }

    public IRestoreWizardPageModel CurrentPage
    {
        get => _currentPage;
        private set
        {
            // Unsubscribing first stops the hidden page's changes from raising notifications here.
            UnsubscribeChanged(_currentPage);
            _currentPage = value;
            SubscribeChanged(_currentPage);
            NotifyChanges();
        }
    }

    public String Title => CurrentPage.Title;

    public Boolean HasPreviousPage => CurrentPage is SelectTargetDirectoryModel;

    public Boolean HasNextPage => CurrentPage is ChecksBeforeDownloadModel;

    public Boolean IsPageValid => CurrentPage.IsValid;

    public void Cancel() => _onClose();

    public void Back()
    {
        Check.Property(HasPreviousPage, nameof(HasPreviousPage));
        CurrentPage = _checksBeforeDownload;
    }

    public async Task Next()
    {
        Check.Property(HasNextPage, nameof(HasNextPage));
        Check.Property(IsPageValid, nameof(IsPageValid));
        // ??= builds the directory page only on the first Next. After Back then Next, the same
        // instance returns with its earlier selection.
        CurrentPage = _selectTargetDirectory ??= await SelectTargetDirectoryModel.Create(_currentDbPath, _sender, _ensureDirectory);
    }

    public async Task<Boolean> StartRestore()
    {
        // Each precondition is checked before any side effect, so nothing is sent unless the
        // directory page is shown and fully filled.
        Check.State(CurrentPage == _selectTargetDirectory, "CurrentPage is SelectTargetPathModel");
        Check.State(_selectTargetDirectory?.SelectedDirectory != null, "Selected directory is needed");
        Check.State(_selectTargetDirectory.NeededDiskSpace != null, "Required disk space is needed");
        Check.State(_selectTargetDirectory.NumberOfFiles != null, "Number of files is needed");
        Check.Property(IsPageValid, nameof(IsPageValid));

        // Returns false without sending if the directory cannot be ensured. It returns true only
        // after the request has been awaited.
        if (await _selectTargetDirectory.EnsureSelectedDirectory() == false)
            return false;

        await _sender.Send(new StartRestoreRequest
        {
            TargetPath = _selectTargetDirectory.SelectedDirectory
        });

        return true;
    }
}
