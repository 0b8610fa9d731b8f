/*
 * Defines the contract for the wizard host: its four navigation buttons, window title, current
 * page and shared model, plus the operations for starting and cancelling an installation.
 */
using System.Windows.Controls;
using Lordatec.Installer.Bootstrapper;
using Lordatec.Installer.UserInterface;

namespace Lordatec.CloudDrive.Installer.UserInterface
{
    public interface IInstallerProperties
    {
        Button Next { get; }
        Button Back { get; }
        Button Cancel { get; }
        Button Close { get; }
        string WindowTitle { get; set; }
        /// <summary>
        /// The setter lets navigation replace the displayed page.
        /// </summary>
        InstallerPage CurrentPage { get; set; }

        void StartInstallation(InstallOperation operation);
        InstallerModel Model { get; }
        void CancelInstallation();
    }
}
