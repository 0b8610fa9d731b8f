/*
 * Code-behind that loads this resource dictionary's XAML content.
 */
using System.Windows;

namespace Lordatec.CloudDrive.Agent.Tray;

public partial class NotifyIconResources : ResourceDictionary
{
    public NotifyIconResources()
    {
        InitializeComponent();
    }
}
