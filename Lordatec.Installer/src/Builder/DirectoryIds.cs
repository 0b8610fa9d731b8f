namespace Lordatec.Installer.Builder
{
	/// <summary>
	/// Constants for directory id in a wix project.
	/// </summary>
	public static class DirectoryIds
	{
		/// <summary>
		/// Installation directory of the application and data.
		/// </summary>
		public const string InstallDir = "INSTALLDIR";
		/// <summary>
		/// Directory for the application data.
		/// </summary>
		public const string DataDir = "DATADIR";
	}
}
