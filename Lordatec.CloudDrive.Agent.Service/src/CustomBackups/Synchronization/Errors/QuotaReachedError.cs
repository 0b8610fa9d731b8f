/*
 * Reports a third-party backup whose synchronization stopped because the subscription's storage
 * quota was used up. The constructor stores the quota size and the used byte count. GetMessage
 * turns both into readable sizes through ByteSizeDisplay and puts them, with the backup name, into
 * the localized text.
 */
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using System.Diagnostics.CodeAnalysis;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization.Errors;

public sealed class QuotaReachedError : CustomBackupError
{
    [SetsRequiredMembers]
    public QuotaReachedError(CustomBackupInfo backup, long quotaSizeBytes, long bytesUsed)
        : base(backup)
    {
        QuotaSizeBytes = quotaSizeBytes;
        BytesUsed = bytesUsed;
    }

    /// <summary>
    /// Without SetsRequiredMembers, both byte counts must be set in an object initializer.
    /// </summary>
    public QuotaReachedError()
    {
    }

    public override string GroupName => Nls["Insufficient storage space for third-party backup"];

    public override string GetMessage()
    {
        var bytesUsed = new ByteSizeDisplay(BytesUsed);
        var quota = new ByteSizeDisplay(QuotaSizeBytes);
        return Nls["Third-party backup '{0}' failed because there was insufficient storage space for your subscription, {1} of {2} are already used.", Info.Name, bytesUsed.Display, quota.Display];
    }

    public required long QuotaSizeBytes { get; init; }
    public required long BytesUsed { get; init; }
}
