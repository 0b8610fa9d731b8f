namespace Lordatec.CloudDrive.Agent.Service.CustomBackups;

/// <summary>
/// A failure of a custom backup operation; it turns into the errors it stands for once the backup
/// they belong to is known.
/// </summary>
public sealed class CustomBackupException : Exception
{
    private readonly Func<CustomBackupInfo, CustomBackupError[]> _getErrors;

    public CustomBackupException(Func<CustomBackupInfo, CustomBackupError[]> getErrors, string message,
                                 Exception? innerException = null)
        : base(message, innerException)
    {
        _getErrors = getErrors;
    }

    public CustomBackupError[] GetErrors(CustomBackupInfo backup) => _getErrors(backup);
}
