using System.ComponentModel;
using Lordatec.Installer.Bootstrapper;

namespace Lordatec.CloudDrive.Installer.UserInterface
{
    /// <summary>
    /// State of the running installation, bound by the progress page: which texts it shows and how far the run is.
    /// </summary>
    public sealed class InstallerStateModel : INotifyPropertyChanged
    {
        public InstallerStateModel(InstallOperation operation)
        {
            IsUninstall = operation == InstallOperation.Uninstall;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public bool IsUninstall { get; }

        public bool IsInstall => !IsUninstall;

        /// <summary>True while packages are installed or removed (not while a layout only copies them).</summary>
        public bool IsRunning { get; private set; }

        /// <summary>True between the package's DeploymentStarted and DeploymentCompleted messages.</summary>
        public bool IsDeploying { get; private set; }

        public bool IsCompleted { get; private set; }

        public string PackageId { get; private set; }

        public int OverallProgress { get; private set; }

        public void StartInstallation(bool isInstallation)
        {
            IsRunning = isInstallation;
            OnPropertyChanged(nameof(IsRunning));
        }

        public void UpdateDeployment(bool running)
        {
            IsDeploying = running;
            OnPropertyChanged(nameof(IsDeploying));
        }

        public void UpdateProgress(string packageId, int progressPercentage, int overallPercentage)
        {
            PackageId = packageId;
            OverallProgress = overallPercentage;
            OnPropertyChanged(nameof(PackageId));
            OnPropertyChanged(nameof(OverallProgress));
        }

        public void CompleteInstallation()
        {
            IsRunning = false;
            IsCompleted = true;
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(IsCompleted));
        }

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
