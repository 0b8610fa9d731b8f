using System.Windows;
using Lordatec.Installer.Provider;

namespace Lordatec.CloudDrive.Installer.UserInterface
{
   /// <summary>
   /// Shows the license agreement (the embedded Eula.txt); Next starts the operation once it is accepted.
   /// </summary>
   public partial class AcceptEulaPage
   {
      /// <param name="properties">The wizard.</param>
      /// <param name="accepted">Whether the agreement shows as accepted already.</param>
      public AcceptEulaPage(IInstallerProperties properties, bool accepted) : base(properties)
      {
         InitializeComponent();
         Properties.Back.Visibility = Visibility.Visible;
         EulaText.Text = EmbeddedResources.GetText("Eula.txt");
         AcceptCheckBox.Content = Nls["I accept the terms of the license agreement."];
         AcceptCheckBox.IsChecked = accepted;
         Properties.Next.IsEnabled = accepted;
      }

      private void OnAcceptChanged(object sender, RoutedEventArgs e)
      {
         Properties.Next.IsEnabled = AcceptCheckBox.IsChecked == true;
      }

      public override void OnNext()
      {
         Properties.StartInstallation(Properties.Model.InstallOperation);
      }
   }
}
