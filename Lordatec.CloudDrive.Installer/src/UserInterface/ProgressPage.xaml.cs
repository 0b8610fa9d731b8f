/*
 * Shows the progress page while the install or uninstall runs. Navigation and cancel buttons are
 * hidden or disabled for the whole time. The page is bound to the shared state model, and both the
 * install and uninstall texts are filled with the manufacturer and agent name.
 */
using System.Windows;
using Lordatec.Installer.UserInterface;
using File = System.IO.File;

namespace Lordatec.CloudDrive.Installer.UserInterface
{
   /// <summary>
   /// Interaction logic for ProgressPage.xaml
   /// </summary>
   public partial class ProgressPage
   {
      public ProgressPage(IInstallerProperties properties) : base(properties)
      {
         InitializeComponent();
         // Back and Next are collapsed, and Cancel and Close are disabled, so the user cannot
         // leave the page or interrupt the install while it is running.
         Properties.Back.Visibility = Properties.Next.Visibility = Visibility.Collapsed;
         Properties.Cancel.IsEnabled = Properties.Close.IsEnabled = false;

         DataContext = Properties.Model.StateModel;
         TextInstallStatus.Text = Nls["Installing"];
         TextUninstallStatus.Text = Nls["Uninstalling"];
         TextInstallDescription.Text = Nls["Please wait while Setup installs {0} {1} on your computer.",
            properties.Model.ProductInfo.Manufacturer, properties.Model.ProductInfo.AgentDisplayName];
         TextUninstallDescription.Text = Nls["Please wait while the setup uninstalls {0} {1} from your computer.",
            properties.Model.ProductInfo.Manufacturer, properties.Model.ProductInfo.AgentDisplayName];
      }

      /// <summary>
      /// OnNext is empty, so this page never moves to another page by itself.
      /// </summary>
      public override void OnNext()
      {
      }
   }
}
