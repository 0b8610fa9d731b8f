/*
 * Reports a third-party backup synchronization that could not read one of its source files. It
 * keeps the file path, so GetMessage can name both the backup and the file in the localized text.
 * The parameterless constructor needs FilePath set by an object initializer.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;

public sealed class SourceFileReadError : CustomBackupError
{
    [SetsRequiredMembers]
    public SourceFileReadError(CustomBackupInfo backup, string filePath)
        : base(backup)
    {
        FilePath = filePath;
    }

    public SourceFileReadError()
    {
    }

    public required string FilePath { get; init; }

    public override string GroupName => Nls["Failed to read third-party file"];

    public override string GetMessage()
    {
        return Nls["When synchronizing third-party backup '{0}', the source file '{1}' could not be read. It was probably being used by another process.", Info.Name, FilePath];
    }
}
