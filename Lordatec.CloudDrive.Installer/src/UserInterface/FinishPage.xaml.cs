/*
 * Last page of the wizard: it collapses Back, Next and Cancel, leaves Close as the one enabled
 * button, and words its message by whether the state model was built for an uninstall.
 */
using System.Windows;

namespace Lordatec.CloudDrive.Installer.UserInterface
{
   /// <summary>
   /// Tells that the operation finished; only Close is left.
   /// </summary>
   public partial class FinishPage
   {
      public FinishPage(IInstallerProperties properties) : base(properties)
      {
         InitializeComponent();
         Properties.Back.Visibility = Properties.Next.Visibility = Properties.Cancel.Visibility = Visibility.Collapsed;
         Properties.Close.Visibility = Visibility.Visible;
         Properties.Close.IsEnabled = true;
         Properties.Close.Content = Nls["Close"];

         var product = Properties.Model.ProductInfo;
         // The manufacturer and the agent's display name fill the {0} and {1} of the translated
         // sentence.
         Description.Text = Properties.Model.StateModel.IsUninstall
            ? Nls["{0} {1} has been uninstalled from your computer.", product.Manufacturer, product.AgentDisplayName]
            : Nls["{0} {1} has been installed on your computer.", product.Manufacturer, product.AgentDisplayName];
      }

      /// <summary>
      /// Next is collapsed on this page, so there is nothing to do.
      /// </summary>
      public override void OnNext()
      {
      }
   }
}
