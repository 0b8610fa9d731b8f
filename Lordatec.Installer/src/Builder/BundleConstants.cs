/*
 * Holds the names of bootstrapper engine variables as string constants. WixBundleOriginalSource
 * and Language must equal the literals that CustomBootstrapper's properties pass to the engine, so
 * changing either value breaks that lookup.
 */
namespace Lordatec.Installer.Builder
{
	/// <summary>
	/// Constants for variables in the WixToolset.Mba.Core.BootstrapperApplication.Engine.
	/// </summary>
	public static class BundleConstants
	{
		public const string WixBundleOriginalSource = "WixBundleOriginalSource";
		public const string Language = "LANGUAGE";
		public const string UninstallerExe = "UNINSTALLER_EXE";
		public const string InstallerExe = "INSTALLER_EXE";
		public const string UninstallerPath = "UNINSTALLER_PATH";
		public const string BundleVersion = "BUNDLE_VERSION";
		public const string IsModify = "IS_MODIFY";
	}
}
