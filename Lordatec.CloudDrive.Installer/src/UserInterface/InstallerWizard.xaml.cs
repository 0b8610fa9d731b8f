using System.Windows;
using System.Windows.Controls;
using Lordatec.CloudDrive.Installer.Bootstrapper;
using Lordatec.Installer.Bootstrapper;
using Lordatec.Installer.UserInterface;

namespace Lordatec.CloudDrive.Installer.UserInterface
{
   /// <summary>
   /// The installer's window: shows one page at a time (welcome, license, progress, finish) above the navigation
   /// buttons, and hands the user's choice to the application.
   /// </summary>
   public partial class InstallerWizard : IInstallerProperties
   {
      private readonly InstallerApplication _app;

      public InstallerWizard(InstallerApplication app)
      {
         _app = app;
         InitializeComponent();
         Title = app.Model.ProductInfo.Name;
      }

      // Explicit, as Window has its own Close.
      Button IInstallerProperties.Next => NextButton;
      Button IInstallerProperties.Back => BackButton;
      Button IInstallerProperties.Cancel => CancelButton;
      Button IInstallerProperties.Close => CloseButton;

      public string WindowTitle
      {
         get => Title;
         set => Title = value;
      }

      public InstallerPage CurrentPage
      {
         get => (InstallerPage)PageHost.Content;
         set => PageHost.Content = value;
      }

      public InstallerModel Model => _app.Model;

      public void ShowWelcomePage(InstallOperation operation)
      {
         Model.InstallOperation = operation;
         NextButton.IsEnabled = true;
         CurrentPage = new WelcomePage(this);
      }

      public void ShowProgressPage()
      {
         CurrentPage = new ProgressPage(this);
      }

      public void ShowFinishPage()
      {
         CurrentPage = new FinishPage(this);
      }

      public void StartInstallation(InstallOperation operation)
      {
         Model.InstallOperation = operation;
         ShowProgressPage();
         _app.StartInstallation();
      }

      /// <summary>
      /// Closes the wizard before anything is installed; the application ends with it.
      /// </summary>
      public void CancelInstallation()
      {
         Close();
      }

      private void OnBackClick(object sender, RoutedEventArgs e) => ShowWelcomePage(Model.InstallOperation);

      private void OnNextClick(object sender, RoutedEventArgs e) => CurrentPage.OnNext();

      private void OnCancelClick(object sender, RoutedEventArgs e) => CancelInstallation();

      private void OnCloseClick(object sender, RoutedEventArgs e) => Close();
   }
}
