namespace Lordatec.Installer.Builder
{
	/// <summary>
	/// Names of registry keys.
	/// </summary>
	public static class RegistryConstants
	{
		/// <summary>
		/// Name of the directory key for the Location from WiX.
		/// </summary>
		public const string KeyNameLocation = "Location";
	}
}
