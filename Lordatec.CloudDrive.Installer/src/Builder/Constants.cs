/*
 * Shared string names used when building the installer: the two agent executable file names, plus
 * property names read from the installer engine. Several of those, such as REMOVE and REINSTALL,
 * match standard Windows Installer property names.
 */
namespace Lordatec.CloudDrive.Installer.Builder
{
    public static class Constants
    {
        /// <summary>
        /// Binaries
        /// </summary>
        public const string TrayExecutableName = "Lordatec.CloudDrive.Agent.Tray.exe";

        public const string AgentExecutableName = "Lordatec.CloudDrive.Agent.Service.exe";

        public static class EngineConstants
        {
            public const string FoundPreviousVersion = "FOUNDPREVIOUSVERSION";
            public const string Remove = "REMOVE";
            public const string Installed = "Installed";
            public const string Reinstall = "REINSTALL";
            public const string UpgradingProductCode = "UPGRADINGPRODUCTCODE";

            /// <summary>
            /// A dotted identifier kept exactly as the engine expects it.
            /// </summary>
            public const string BinariesDir = @"INSTALLDIR.binaries";
        }
    }
}
