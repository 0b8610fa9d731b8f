using Lordatec.Installer.Bootstrapper;
using Lordatec.Installer.Provider;
using WixToolset.Mba.Core;

namespace Lordatec.CloudDrive.Installer.Bootstrapper
{
    /// <summary>
    /// Stands in for the WPF InstallerApplication (WPF can't load here): records what the bootstrapper asks of its
    /// UI, and hands the user's choice back through the same callback.
    /// </summary>
    public sealed class InstallerApplication
    {
        public InstallerApplication(ILogInstaller log, StartInstallationCallback startInstallationCallback, ProductInfo productInfo)
        {
            StartInstallation = startInstallationCallback;
        }

        public delegate void StartInstallationCallback(InstallOperation operation);

        /// <summary>What the wizard calls when the user goes on.</summary>
        public StartInstallationCallback StartInstallation { get; }

        public InstallOperation? ShownOperation { get; private set; }

        public List<string> Dialogs { get; } = [];

        public IntPtr HwndUi => IntPtr.Zero;

        public void ShowInstallerUi(bool installStarted, InstallOperation operation, string version, string uiMode) => ShownOperation = operation;

        public void InstallWithoutUi(InstallOperation operation) => StartInstallation(operation);

        public void ShowAsyncErrorDialog(string caption, string message) => Dialogs.Add(caption);

        public void ShowAsyncInfoDialog(string caption, string message) => Dialogs.Add(caption);

        public void ShowErrorDialog(string caption, string message) => Dialogs.Add(caption);

        public void Run() { }

        public void Shutdown(int exitCode) { }

        public void ConfirmRestart() { }

        public void OnDeploymentMessage(bool running) { }

        public void UpdateProgress(string packageId, int progressPercentage, int overallPercentage) { }

        public void OnInstallationComplete(int status, LaunchAction plannedAction) { }
    }
}

namespace System.Windows
{
    /// <summary>Stands in for WPF's MessageBox, which the bootstrapper shows when copying its logs fails.</summary>
    internal static class MessageBox
    {
        public static void Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon) { }
    }

    internal enum MessageBoxButton { OK }

    internal enum MessageBoxImage { Exclamation }
}
