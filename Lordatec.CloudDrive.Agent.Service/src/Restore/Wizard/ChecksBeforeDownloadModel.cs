/*
 * Backs the first restore wizard page: IsValid is true only when both checkboxes are ticked. Each
 * setter raises NotifyChanges, so a subscriber such as RestoreWizardModel sees validity change as
 * the user ticks or clears either box.
 */
namespace Lordatec.CloudDrive.Agent.Service.Restore.Wizard;

public sealed class ChecksBeforeDownloadModel : DataModel, IRestoreWizardPageModel
{
    bool _isVistaSoftUnavailableChecked;
    bool _isDataUploadUnavailableChecked;

    public ChecksBeforeDownloadModel()
    {
        Title = Nls["Checks before download"];
        // Title is set before change tracking starts.
        StartChangeTracking();
    }

    public String Title { get; }

    public Boolean IsValid => IsVistaSoftUnavailableChecked && IsDataUploadUnavailableChecked;

    public Boolean IsVistaSoftUnavailableChecked
    {
        get => _isVistaSoftUnavailableChecked;
        set
        {
            _isVistaSoftUnavailableChecked = value;
            NotifyChanges();
        }
    }

    public Boolean IsDataUploadUnavailableChecked
    {
        get => _isDataUploadUnavailableChecked;
        set
        {
            _isDataUploadUnavailableChecked = value;
            NotifyChanges();
        }
    }
}
