namespace Lordatec.CloudDrive.Agent.Service.AutoUpdate
{
    /// <summary>
    /// Options to configure auto update
    /// </summary>
    public sealed class AutoUpdateOptions
    {
        /// <summary>
        /// The configuration section name that AddAutoUpdate binds to.
        /// </summary>
        public const string AutoUpdate = "AutoUpdate";

        /// <summary>
        /// The access URL for version API, i.e. the Portal URL
        /// </summary>
        public string? VersionApiUrl { get; set; }

        /// <summary>
        /// The application for which to check for versions
        /// </summary>
        public string Application { get; set; } = "VistaSoftCloudDrive";
        
        /// <summary>
        /// A flag to indicate whether auto updates are enabled or not 
        /// </summary>
        public bool AutoUpdateEnabled { get; set; }
    }
}
