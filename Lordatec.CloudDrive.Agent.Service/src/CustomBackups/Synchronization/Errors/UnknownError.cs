/*
 * Custom backup error that wraps an arbitrary failure message, taken either from a string or from
 * an exception's Message. The message is shown after the backup's name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;

public sealed class UnknownError : CustomBackupError
{
    public required string ErrorMessage { get; init; }

    [SetsRequiredMembers]
    public UnknownError(CustomBackupInfo backup, Exception ex) : this(backup, ex.Message)
    {
        ErrorMessage = ex.Message;
    }

    [SetsRequiredMembers]
    public UnknownError(CustomBackupInfo backup, string errorMessage) : base(backup)
    {
        ErrorMessage = errorMessage;
    }

    public UnknownError() {}

    public override string GroupName => Nls["Third-party backup failed"];

    public override string GetMessage()
    {
        return Nls["Third-party backup '{0}' failed: {1}", Info.Name, ErrorMessage];
    }
}
