/*
 * Immutable snapshot of a transfer's progress: the file in flight, what remains and the running
 * totals, with CreateInitial giving the idle starting state.
 */
namespace Lordatec.CloudDrive.Agent.Service.FileTransfer;

public sealed record FileTransferState
{
    public required string? CurrentPathName { get; init; }

    public required long CurrentFileSize { get; init; }

    public required int RemainingFileCount { get; init; }

    public required long RemainingDataSize { get; init; }

    public int TotalFileCount { get; init; }

    public long BytesTransferred { get; init; }


    /// <summary>
    /// TotalFileCount and BytesTransferred are not required, so they stay zero here.
    /// </summary>
    public static FileTransferState CreateInitial() => new()
    {
        CurrentPathName = null,
        CurrentFileSize = 0,
        RemainingFileCount = 0,
        RemainingDataSize = 0,
    };
}
