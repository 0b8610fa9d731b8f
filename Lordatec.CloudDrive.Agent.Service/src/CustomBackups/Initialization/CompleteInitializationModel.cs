/*
 * Opens the complete-setup dialog for one backup and, when the user confirms it, runs one of two
 * injected callbacks depending on the chosen path. Each Show call builds a new dialog model from
 * the stored backup id, data getter and validator.
 */
using System.ComponentModel;
using Lordatec.Framework.Presentation.Dialogs;
using DataPathValidation = Lordatec.CloudDrive.Agent.Service.CustomBackups.DataPathValidation;


namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Initialization;

/// <summary>
/// Model of a control to repair the setup.
/// </summary>
public class CompleteInitializationModel : INotifyPropertyChanged
{
	private readonly Guid _backupUid;

	private readonly Func<(string SourcePath, string RestorePath)> _getData;

	private readonly DataPathValidation.IValidateSourcePath _validator;

	private readonly Func<Task> _initializeBackup;

	private readonly Func<Task> _reinitializeBackup;

	private readonly IShowDialogs _showDialogs;

	/// <summary>
	/// Creates a new instance of this model.
	/// </summary>
	public CompleteInitializationModel(Guid backupUid, Func<(string SourcePath, string RestorePath)> getData, DataPathValidation.IValidateSourcePath validator, Func<Task> useRestorePath, Func<Task> rejectRestore, IShowDialogs showDialogs)
	{
		_backupUid = backupUid;
		_getData = getData;
		_validator = validator;
		_initializeBackup = useRestorePath;
		_reinitializeBackup = rejectRestore;
		_showDialogs = showDialogs;
	}

	/// <summary>
	/// Shows the dialog which allows to repair the setup.
	/// </summary>
	public async Task Show()
	{
		var dialogModel = new CompleteInitializationDialogModel(_backupUid, _getData, _validator);
		// Nothing runs when the dialog closes with false, as Cancel does.
		if (await _showDialogs.Show(dialogModel))
		{
			// UseRestorePath is also false while a restore-path error exists, so a confirmed
			// dialog then runs the reinitialize callback, as with KeepCurrentPath.
			if (dialogModel.UseRestorePath)
			{
				await _initializeBackup();
			}
			else
			{
				await _reinitializeBackup();
			}
		}
	}

	public event PropertyChangedEventHandler? PropertyChanged;
}
