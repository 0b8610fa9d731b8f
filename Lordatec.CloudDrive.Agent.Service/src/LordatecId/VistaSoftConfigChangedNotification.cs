/*
 * IsVistaSoftSetupErrorDetected is true when either the key-file flag or the data-not-found flag
 * is set.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class VistaSoftConfigChangedNotification : INotification
{
    public bool IsVistaSoftSetupErrorDetected => this.KeyFileMissingOrCorrupted || this.DataNotFound;
    public bool KeyFileMissingOrCorrupted { get; init; }
    public bool DataNotFound { get; init; }
}
