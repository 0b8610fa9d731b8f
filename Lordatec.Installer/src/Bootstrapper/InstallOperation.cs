namespace Lordatec.Installer.Bootstrapper
{
	/// <summary>
	/// Installation working modes.
	/// </summary>
	public enum InstallOperation
	{
		/// <summary>
		/// Install the application.
		/// </summary>
		Install,
		/// <summary>
		/// Modify an existing installation.
		/// </summary>
		Modify,
		/// <summary>
		/// Uninstall the application.
		/// </summary>
		Uninstall,
		/// <summary>
		/// Repair the installation.
		/// </summary>
		Repair,
		/// <summary>
		/// Update the installation.
		/// </summary>
		Update,
		/// <summary>
		/// Copy the bundle and its packages to a folder, installing nothing.
		/// </summary>
		Layout
	}
}
