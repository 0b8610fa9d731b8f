// Stand-in for WixToolset.Mba.Core (not served here): the event arguments of the engine's
// callbacks, with the members the installer reads or sets.
namespace WixToolset.Mba.Core
{
    /// <summary>
    /// Unlike the library's event arguments, which the engine fills through constructors and
    /// exposes with getters only, these use init setters so that ExampleEngine or a test can build
    /// them directly.
    /// </summary>
    public class DetectRelatedBundleEventArgs : EventArgs
    {
        public string ProductCode { get; init; }
        public RelationType RelationType { get; init; }
        public string Version { get; init; }
    }

    public class DetectPackageCompleteEventArgs : EventArgs
    {
        public string PackageId { get; init; }
        public PackageState State { get; init; }
    }

    public class DetectRelatedMsiPackageEventArgs : EventArgs
    {
        public string PackageId { get; init; }
        public string ProductCode { get; init; }
        public string Version { get; init; }
        public RelatedOperation Operation { get; init; }
    }

    public class DetectMsiFeatureEventArgs : EventArgs
    {
        public string PackageId { get; init; }
        public string FeatureId { get; init; }
        public FeatureState State { get; init; }
    }

    public class PlanPackageBeginEventArgs : EventArgs
    {
        public string PackageId { get; init; }
        /// <summary>The requested state; the application may change it.</summary>
        public RequestState State { get; set; }
    }

    public class PlanCompleteEventArgs : EventArgs
    {
        public int Status { get; init; }
    }

    public class CachePackageBeginEventArgs : EventArgs
    {
        public string PackageId { get; init; }
    }

    public class ExecuteProgressEventArgs : EventArgs
    {
        public string PackageId { get; init; }
        public int ProgressPercentage { get; init; }
        public int OverallPercentage { get; init; }
    }

    public class ExecuteMsiMessageEventArgs : EventArgs
    {
        public string PackageId { get; init; }
        public InstallMessage MessageType { get; init; }
        public string Message { get; init; }
        public string[] Data { get; init; } = [];
    }

    public class ExecutePackageCompleteEventArgs : EventArgs
    {
        public string PackageId { get; init; }
        public int Status { get; init; }
        public ApplyRestart Restart { get; init; }
    }

    public class ExecuteCompleteEventArgs : EventArgs
    {
        public int Status { get; init; }
    }

    public class ApplyCompleteEventArgs : EventArgs
    {
        public int Status { get; init; }
        public ApplyRestart Restart { get; init; }
    }

    public class ShutdownEventArgs : EventArgs
    {
        /// <summary>What the engine does on shutdown; the application may change it.</summary>
        public BOOTSTRAPPER_SHUTDOWN_ACTION Action { get; set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public string PackageId { get; init; }
        public ErrorType ErrorType { get; init; }
        public string ErrorMessage { get; init; }
    }
}
