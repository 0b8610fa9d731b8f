/*
 * The welcome page lets the user pick the setup language, and the chosen culture is applied to the
 * whole UI. It builds specific cultures from SupportedLanguages and preselects the one that
 * matches the system language. It then reapplies all translated texts each time the selection
 * changes.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using Lordatec.Installer.UserInterface;
using File = System.IO.File;

namespace Lordatec.CloudDrive.Installer.UserInterface
{
   /// <summary>
   /// Interaction logic for WelcomePage.xaml
   /// </summary>
   public partial class WelcomePage
   {
      public WelcomePage(IInstallerProperties properties) : base(properties)
      {
         InitializeComponent();
         properties.Back.Visibility = System.Windows.Visibility.Collapsed;

         var languages = SupportedLanguages
            .Select(CultureInfo.CreateSpecificCulture)
            .ToList();

         ComboBoxLanguage.ItemsSource = languages;
         // The choice matches on the two-letter language code, so a "de-AT" system selects a
         // German entry. If nothing matches, the first language is used. An empty
         // SupportedLanguages list would make First throw.
         ComboBoxLanguage.SelectedItem =
            languages.FirstOrDefault(info =>
               string.Equals(info.TwoLetterISOLanguageName,
                  CultureInfo.CurrentCulture.TwoLetterISOLanguageName, System.StringComparison.InvariantCultureIgnoreCase))
            ?? languages.First();
         // The handler is attached only after the initial selection, so it does not fire during
         // setup. The direct call then applies the chosen language once before the page is shown.
         ComboBoxLanguage.SelectionChanged += RefreshLanguage;
         RefreshLanguage();
      }

      private void RefreshLanguage(object sender = null, SelectionChangedEventArgs e = null)
      {
         // CultureInfo.ToString returns the culture name, for example "de-DE", which is turned
         // back into a specific culture. Nls and both thread cultures are updated together, so
         // later pages and message box buttons use the same language.
         Nls.ActiveCulture = CultureInfo.CreateSpecificCulture(ComboBoxLanguage.SelectedItem.ToString());
         Thread.CurrentThread.CurrentCulture = Nls.ActiveCulture;
         Thread.CurrentThread.CurrentUICulture = Nls.ActiveCulture;
         MessageBoxManager.Yes = Nls["Yes"];
         MessageBoxManager.No = Nls["No"];
         
         Properties.WindowTitle = Nls["Setup - {0} {1} {2}",
            Properties.Model.ProductInfo.Manufacturer, Properties.Model.ProductInfo.AgentDisplayName, Properties.Model.Version];
         Description.Text = Nls["Welcome to the {0} {1} Setup Assistant.",
            Properties.Model.ProductInfo.Manufacturer, Properties.Model.ProductInfo.AgentDisplayName];
         SelectLanguageDescription.Text = Nls["Please select the language to be used during the installation."];
         Properties.Next.Content = Nls["Next"];
         Properties.Back.Content = Nls["Back"];
         Properties.Cancel.Content = Nls["Cancel"];
      }

      public override void OnNext()
      {
         Properties.CurrentPage = new AcceptEulaPage(Properties, false);
      }
   }
}
