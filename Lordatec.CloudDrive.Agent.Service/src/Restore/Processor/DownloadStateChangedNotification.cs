using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   Notifies listeners about changes of the restore download state.
    /// </summary>
    public sealed class DownloadStateChangedNotification
        : INotification
    {
        /// <summary>
        ///   Gets the file which is currently transferred.
        /// </summary>
        public required string CurrentFile { get; init; }

        /// <summary>
        ///   Gets the total size of the current file to transfer.
        /// </summary>
        /// <remarks>
        ///   Is set to <c>null</c> in case currently no file is transferred. 
        /// </remarks>
        public required long? CurrentSize { get; init; }

        /// <summary>
        ///   Gets the completed portion of the current file which was transferred.
        /// </summary>
        /// <remarks>
        ///   Is set to <c>null</c> in case currently no file is transferred. 
        /// </remarks>
        public required long? CompletedSize { get; init; }

        /// <summary>
        ///   Gets whether the download stats should be refreshed.
        /// </summary>
        public bool RefreshDownloadStats { get; init; }
    }
}
