/*
 * Lets the user edit a backup's source directory. Each change runs attribute validation and then
 * DataPathValidation on the normalized path. For an existing backup holding data, moving to a
 * different path needs an explicit confirmation, kept in _confirmedSourcePath. CheckCanProceed
 * checks asynchronously that the path exists before moving on, and Intercept adds the stored error
 * and any missing confirmation to the validation results.
 */
using Lordatec.Framework;
using Lordatec.Framework.Common.FileAccess;
using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Validation;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public sealed class SelectSourcePathModel:EditModel,ConfigureBackupModel.IPage,ConfigureBackupModel.INormalizable,IInterceptValidation
{
	private readonly CustomBackupInfo? _backup;
	private readonly DataPathValidation.IValidateSourcePath _validator;
	private readonly Guid? _backupUid;
	private string _sourcePath;
	private ErrorDescription? _error;
	private string? _confirmedSourcePath;

    
	public SelectSourcePathModel(CustomBackupInfo? backup,DataPathValidation.IValidateSourcePath validator)
	{
		_backup=backup;
		_validator=validator;
		_backupUid=backup?.Uid;
		_sourcePath=backup?.SourcePath??string.Empty;
        
		StartChangeTracking();
	}

	[IsRequired]
	[IsValidDirectoryPath(PathMustExist=false)]
	public string SourcePath
	{
		get=>_sourcePath;
		set
		{
			_sourcePath=value;
			ValidatePath();
			// Drops the confirmation once the path moves away from the confirmed one, so returning
			// to a changed path requires confirming again.
			if(ShowChangedPathWarningFor(_confirmedSourcePath)) 
				_confirmedSourcePath=null;

			NotifyChanges();
		}
	}

	public bool IsSourcePathChangeConfirmed
	{
		// True only while the current path is the one that was confirmed.
		get=>_confirmedSourcePath?.IsSamePath (_sourcePath)==true;
		set
		{
			Check.Property(IsChangedPathWarningShown,nameof(IsChangedPathWarningShown));

			_confirmedSourcePath=value ? _sourcePath : null;
			NotifyChanges();
		}
	}

	public bool IsChangedPathWarningShown=>ShowChangedPathWarningFor(_backup?.SourcePath);

	public ViewAction FocusSourcePath{get;}=new();

	void ConfigureBackupModel.INormalizable.NormalizeData()
	{
		_sourcePath=NormalizePath(_sourcePath);
	}

	/// <summary>
	/// Checks DataPathToCheckIfExists when it is set, otherwise the source path. On failure it
	/// stores the error, refreshes, focuses the field and returns false.
	/// </summary>
	public async Task<bool> CheckCanProceed(Action<string> setProcessingText)
	{
		Check.Property(IsValid,nameof(IsValid));

		var error=await DataPathValidation.CheckDataPathExists(DataPathToCheckIfExists ?? _sourcePath,nameof(SourcePath),setProcessingText);
		_error=error; 
		if(error==null) return true;

		NotifyChanges();
		FocusSourcePath.Invoke();
		await Task.Delay(10); //give it some time to draw the validation errors
        
		return false;
	}

	public string? DataPathToCheckIfExists{private get;set;}

	/// <summary>
	/// Runs the deeper DataPathValidation check only when the attribute rules report no error for
	/// SourcePath.
	/// </summary>
	private void ValidatePath()
	{
		_error=null;
		
		//first use the default validation (but disregard isSourcePathRequired)
		_error=GetValidationErrors().FirstOrDefault(e=>e.MemberNames.Contains(nameof(SourcePath)))?.ErrorDescription;
		if(_error!=null) return;
        
		//now test the source path further
		var normalizedPath=NormalizePath(_sourcePath);
		_error=DataPathValidation.ValidateDataPath(normalizedPath,_validator,_backupUid,true,out _);
	}

	private static string NormalizePath(string path)
	{
		return PathHelper.NormalizePath(path) ?? string.Empty;
	}

	/// <summary>
	/// Warns only for a valid path that differs from originalPath, and only when the backup's total
	/// size is not 0; for example, a backup holding 0 bytes never triggers it.
	/// </summary>
	private bool ShowChangedPathWarningFor(string? originalPath)
		=>_error==null && _backup?.TotalSize!=0 && originalPath!=null
		 && !NormalizePath(_sourcePath).IsSamePath(originalPath);

	/// <summary>
	/// Reports the stored path error under SourcePath, and a missing confirmation under
	/// IsSourcePathChangeConfirmed.
	/// </summary>
	void IInterceptValidation.Intercept(ValidationInvocation invocation)
	{
		invocation.Proceed();
        
		if(_error!=null) invocation.Errors.Add(new ValidationError(_error, [nameof(SourcePath)]));

		//only check if user confirmation is needed if we have no further errors so that message won't disappear once the field is edited
		if(invocation.Errors.IsEmpty() && IsChangedPathWarningShown && _confirmedSourcePath==null) 
			invocation.Errors.Add(new ValidationError(new ErrorDescription(string.Empty, MarkForNls.Nls["Value is required."]),[nameof(IsSourcePathChangeConfirmed)]));
	}
}
