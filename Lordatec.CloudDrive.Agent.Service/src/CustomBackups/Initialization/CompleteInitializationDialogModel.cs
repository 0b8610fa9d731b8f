using System;
using System.Diagnostics.CodeAnalysis;
using DataPathValidation = Lordatec.CloudDrive.Agent.Service.CustomBackups.DataPathValidation;
using Lordatec.Framework;
using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Validation;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Initialization;

/// <summary>
/// Model for the dialog to select the action regarding the new path for the backup.
/// </summary>
public class CompleteInitializationDialogModel : EditModel, IInterceptValidation, IDialogModel<bool>
{
	private readonly DataPathValidation.IValidateSourcePath _validator;
	private readonly Guid _backupUid;
	private ErrorDescription? _error;
	private Selection? _selection;
	private string? _processingText;

	/// <summary>
	/// Creates an instance of this model.
	/// </summary>
	public CompleteInitializationDialogModel(Guid backupUid, Func<(string SourcePath, string RestorePath)> getData, DataPathValidation.IValidateSourcePath validator)
	{
		_backupUid = backupUid;
		_validator = validator;
		var data = getData();
		SourcePath = data.SourcePath;
		RestorePath = data.RestorePath;
		_selection = null;
		// Runs before change tracking starts so that a restore path that fails validation is
		// already known when the dialog first shows and the restore option can be disabled.
		ValidateRestorePath();
		StartChangeTracking();
	}

	/// <summary>
	/// Validates the restore path.
	/// </summary>
	protected void ValidateRestorePath()
	{
		Check.State(RestorePath is not null, $"{nameof(RestorePath)} != null");
		_error = null;
		// Attribute errors on RestorePath, such as missing or malformed, take precedence; the
		// path-specific check runs only for a path that passes them.
		if (GetValidationErrors().Any(e => e.MemberNames.Contains(nameof(RestorePath))))
		{
			return;
		}

		_error = DataPathValidation.ValidateDataPath(RestorePath, _validator, _backupUid, true, out _);
	}


	void IInterceptValidation.Intercept(ValidationInvocation invocation)
	{
		invocation.Proceed();
		if (_error is not null)
		{
			invocation.Errors.Add(new ValidationError(_error, [nameof(RestorePath)]));
		}

		// Until the user picks an option the model stays invalid, which keeps Apply disabled
		// unless KeepCurrentPath is chosen.
		if (_selection is null)
		{
			invocation.Errors.Add(new ValidationError(new ErrorDescription(string.Empty, MarkForNls.Nls["Value is required."]),[nameof(UseRestorePath), nameof(KeepCurrentPath)]));
		}
	}

	/// <summary>
	/// Gets the title of the dialog.
	/// </summary>
	public string Title
	{
		set => throw new NotSupportedException();
		get => Nls["Complete setup"];
	}

	/// <summary>
	/// Gets a value indicating whether the close button is hidden.
	/// </summary>
	public bool HideCloseButton => false;

	/// <summary>
	/// Gets a value indicating whether the dialog can be dragged.
	/// </summary>
	public bool IsDraggable => true;

	/// <summary>
	/// Gets the size of the dialog.
	/// </summary>
	public CustomDialogSize DialogSize { get; init; }

	/// <summary>
	/// Gets or sets the action which closes the dialog.
	/// </summary>
	public Action<bool>? Close { get; set; }

	/// <summary>
	/// Gets the target path of the last restore.
	/// </summary>
	[IsRequired]
	[IsValidDirectoryPath]
	public string? RestorePath { get; private set; }

	/// <summary>
	/// Gets the currently configured data path of the backup.
	/// </summary>
	public string? SourcePath { get; private set; }

	/// <summary>
	/// Gets or sets a value indicating whether to use the restore path as new data path for the backup.
	/// </summary>
	public bool UseRestorePath
	{
		// Stays false while the restore path has an error, even if that option was selected, so
		// Show never acts on a rejected path.
		get => _selection == Selection.UseRestorePath && _error is null;
		set
		{
			// Radio buttons also report false for the option being cleared; ignoring false leaves
			// the selection to the option set to true.
			if (!value)
			{
				return;
			}

			_selection = Selection.UseRestorePath;
			NotifyChanges();
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether to keep the current data path for the backup.
	/// </summary>
	public bool KeepCurrentPath
	{
		get => _selection == Selection.KeepCurrentPath;
		set
		{
			if (!value)
			{
				return;
			}

			_selection = Selection.KeepCurrentPath;
			NotifyChanges();
		}
	}

	/// <summary>
	/// Gets a value indicating whether the UI may apply the changes.
	/// </summary>
	[MemberNotNullWhen(true, nameof(RestorePath))]
	public bool CanApply => (IsValid || _selection == Selection.KeepCurrentPath) && !IsProcessing;

	/// <summary>
	/// Gets the message of the error that occured while validating the restore path.
	/// </summary>
	public string? RestorePathError => _error is not null ? Nls[_error.NlsMessage, _error.NlsParameters] : null;

	/// <summary>
	/// Gets the text to set the UI into the processing state.
	/// </summary>
	public string? ProcessingText
	{
		get => _processingText;
		private set
		{
			_processingText = value;
			NotifyChanges();
		}
	}

	/// <summary>
	/// Cancels this dialog.
	/// </summary>
	public void Cancel()
	{
		Close?.Invoke(false);
	}

	/// <summary>
	/// Applies the changes.
	/// </summary>
	public async Task Apply()
	{
		Check.Property(CanApply, nameof(CanApply));
		if (UseRestorePath)
		{
			// The existence check runs at apply time because the folder may have changed since the
			// dialog opened; ProcessingText is set while it runs, which disables the buttons.
			_error = await DataPathValidation.CheckDataPathExists(RestorePath, nameof(RestorePath), text => ProcessingText = text is not null ? Nls[text] : null);
			if (_error is not null)
			{
				NotifyChanges();
				return;
			}
		}

		// Checked again because the awaited check changed _error and the processing state, so the
		// earlier check no longer holds.
		Check.Property(CanApply, nameof(CanApply));
		Close?.Invoke(true);
	}

	/// <summary>
	/// Gets a value indicating whether currently local data is gathered.
	/// </summary>
	public bool IsProcessing => ProcessingText is not null;

	/// <summary>
	/// The action to use for the new backup path.
	/// </summary>
	public enum Selection
	{
		/// <summary>
		/// The restore path will be used for the future backups.
		/// </summary>
		UseRestorePath,

		/// <summary>
		/// The current path will be used for future backups.
		/// </summary>
		KeepCurrentPath,
	}
}
