using Lordatec.Framework;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Dialogs;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Initialization;

/// <summary>
/// Model of a control which can be shown when the project is initialized.
/// </summary>
public sealed class InitializeBackupModel : DataModel
{
	private readonly Func<string> _getSourcePath;

	private readonly Func<Task> _useLocalData;

	/// <summary>
	/// Creates a new instance of this model.
	/// </summary>
	public InitializeBackupModel(Func<string> getSourcePath, Func<Task> useLocalData, IShowDialogs showDialogs)
	{
		_getSourcePath = getSourcePath;
		_useLocalData = useLocalData;
		ShowDialogs = showDialogs;
		StartChangeTracking();
	}

	/// <summary>
	/// Gets or sets a valud indicating whether a hintshould be shown with a button to show the source data
	/// </summary>
	public bool ShowUnavailableSourceDataHint { get; set; }

	/// <summary>
	/// Gets or sets the provider for the dialogs to ask the user.
	/// </summary>
	public IShowDialogs ShowDialogs { private get; set; }

	/// <summary>
	/// Shows a dialog with the data directory content.
	/// </summary>
	public async Task ShowAvailableSourceData()
	{
		var sourcePath = _getSourcePath();
		// A missing folder and an empty folder are treated alike: either one shows the hint and
		// skips the confirmation, so the cloud copy is never replaced by no data.
		ShowUnavailableSourceDataHint = !Directory.Exists(sourcePath) || Directory.EnumerateFileSystemEntries(sourcePath).IsEmpty();
		NotifyChanges();
		if (ShowUnavailableSourceDataHint)
		{
			return;
		}

		// The cloud copy is replaced only after the user explicitly confirms this warning; a
		// cancel leaves everything unchanged.
		if (await ShowDialogs.Confirm(true, Nls["Complete setup"], Nls["ATTENTION: Please confirm that your current backup in the cloud will be overwritten by the local data and a restore, even by Dürr Dental, will no longer be possible!"], Nls["Confirm"], Nls["Cancel"], Nls["Applying changes..."], Nls["As long as the setup is not complete, your local data will not be backed up to the cloud."], null, null, Nls["Replace the data in the cloud irretrievably with the local data"], DialogSeverity.Warning))
		{
			await _useLocalData();
		}
	}
}
