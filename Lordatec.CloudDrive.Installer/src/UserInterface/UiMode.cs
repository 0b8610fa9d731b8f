namespace Lordatec.CloudDrive.Installer.UserInterface
{
    /// <summary>
    /// The numeric values matter: InstallerApplication compares their decimal strings with the
    /// incoming uiMode text.
    /// </summary>
    public enum UiMode
    {
        Quiet = 2,
        Silent = 3,
        Normal = 4,
    }
}
