/*
 * Custom backup error for a scheduled synchronization that did not run, built with the time that
 * was missed. Its message joins localized sentences: when the backup was last synchronized or that
 * it never was, the missed schedule time, and a reminder to keep the service running. Both times
 * use the short general date format.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;

public sealed class SynchronizationMissedError : CustomBackupError
{
    public required DateTime LastMissedAt { get; init; }

    private string? _message;

    [SetsRequiredMembers]
    public SynchronizationMissedError(CustomBackupInfo backup, DateTime lastMissedAt) : base(backup)
    {
        LastMissedAt = lastMissedAt;
    }

    public SynchronizationMissedError() {}

    public override string GroupName => Nls["Scheduled synchronization of third-party backup did not run"];

    public override string GetMessage()
    {
        // The message is built on the first call and cached in _message for later calls.
        return _message ??= BuildMessage();
    }

    private string BuildMessage()
    {
        var builder = new StringBuilder();

        if (Info.LastSynchronizedAt is null)
        {
            builder.Append(Nls["Third-party backup '{0}' has not been synchronized yet.", Info.Name]).Append(' ');
        }
        else
        {
            builder.Append(Nls["Third-party backup '{0}' has not been synchronized since {1}.", Info.Name, $"{Info.LastSynchronizedAt:g}"]).Append(' ');
        }

        builder.Append(Nls["The synchronization scheduled for {0} did not run.", $"{LastMissedAt:g}"]).Append(' ');

        return builder.Append(Nls["Ensure that the VistaSoft Cloud Drive service is running at the scheduled time."]).ToString();
    }
}
