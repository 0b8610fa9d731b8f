using System.ComponentModel;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Wizard;

/// <summary>
/// A page of the restore wizard: its title, and whether it lets the wizard go on.
/// </summary>
public interface IRestoreWizardPageModel : INotifyPropertyChanged
{
    string Title { get; }

    bool IsValid { get; }
}
