using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    /// <summary>
    ///   A <see cref="RestoreWarning"/> for errors during reconstruction.
    /// </summary>
    public sealed class ReconstructWarning
        : RestoreWarning
    {
        /// <inheritdoc />
        public override string GetMessage()
        {
            // {0} is replaced by the failed image count and {1} by the report path.
            return Tr<ReconstructWarning>.Nls["{0} images could not be reconstructed, see report at:\n{1}", FailedImagesCount, ReportFile];
        }

        /// <summary>
        ///   Gets the count of failed images.
        /// </summary>
        public required int FailedImagesCount { get; init; }

        /// <summary>
        ///   The file in which the reconstruct report is found.
        /// </summary>
        public required string ReportFile { get; init; }
    }
}
