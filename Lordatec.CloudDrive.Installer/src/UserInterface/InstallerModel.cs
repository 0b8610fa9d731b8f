using Lordatec.CloudDrive.Installer.Bootstrapper;
using Lordatec.Installer.Bootstrapper;

namespace Lordatec.CloudDrive.Installer.UserInterface
{
    /// <summary>
    /// What the wizard shows and runs: the product, the version, the operation and the state of the run.
    /// </summary>
    public sealed class InstallerModel
    {
        public InstallerModel(InstallOperation installOperation)
        {
            InstallOperation = installOperation;
            StateModel = new InstallerStateModel(installOperation);
        }

        public InstallOperation InstallOperation { get; set; }

        public ProductInfo ProductInfo { get; set; }

        /// <summary>Bundle version shown to the user, e.g. "26.10.2".</summary>
        public string Version { get; set; }

        public UiMode UiMode { get; set; }

        public InstallerStateModel StateModel { get; }
    }
}
