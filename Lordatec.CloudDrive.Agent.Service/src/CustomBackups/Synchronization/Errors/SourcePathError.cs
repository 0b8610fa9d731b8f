/*
 * Custom backup error reporting that the backup's source directory was missing or could not be
 * accessed. Its localized message names the backup and its source path.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;

public sealed class SourcePathError : CustomBackupError
{
    [SetsRequiredMembers]
    public SourcePathError(CustomBackupInfo backup) : base(backup)
    {
    }

    public SourcePathError() {}

    public override string GroupName => Nls["Source directory of third-party backup not found"];

    public override string GetMessage()
    {
        return Nls["Third-party backup '{0}' failed because source directory '{1}' was not found or was inaccessible.", Info.Name, Info.SourcePath];
    }
}
