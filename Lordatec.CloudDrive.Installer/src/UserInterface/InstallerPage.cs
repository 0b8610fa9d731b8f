using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lordatec.CloudDrive.Installer.UserInterface;
using Lordatec.Installer.Provider;

namespace Lordatec.Installer.UserInterface
{
   /// <summary>
   /// Base of the wizard's pages: a grid whose second column holds the page's content, with the styles the pages
   /// use and the wizard they are shown in.
   /// </summary>
   public abstract class InstallerPage : Grid
   {
      protected InstallerPage(IInstallerProperties properties)
      {
         Properties = properties;
         ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
         ColumnDefinitions.Add(new ColumnDefinition());
         // Added before the page's XAML is loaded, which looks them up.
         Resources["TextStyle"] = new Style(typeof(TextBlock))
         {
            Setters = { new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap), new Setter(TextBlock.FontSizeProperty, 14.0) }
         };
         Resources["ProgressBarBrush"] = Brushes.SteelBlue;
         Resources["ProgressBarBackgroundBrush"] = Brushes.Gainsboro;
         Resources["VisibleWhen"] = new BooleanToVisibilityConverter();
      }

      /// <summary>
      /// Languages the installer offers, as two-letter codes.
      /// </summary>
      protected static IReadOnlyList<string> SupportedLanguages { get; } = ["en", "de", "es", "fr", "it"];

      /// <summary>
      /// The wizard the page is shown in.
      /// </summary>
      protected IInstallerProperties Properties { get; }

      protected Translator Nls => Translator.Nls;

      /// <summary>
      /// Called when the user presses Next.
      /// </summary>
      public abstract void OnNext();
   }
}
