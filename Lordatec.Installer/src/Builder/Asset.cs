namespace Lordatec.Installer.Builder
{
	/// <summary>
	/// A prerequisite installer the bundle carries, and the condition that tells it is already installed.
	/// </summary>
	public class Asset
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Asset"/> class.
		/// </summary>
		public Asset(string id, string packageName, string version, string fileName, string downloadUrl, DetectCondition detectCondition)
		{
			Id = id;
			FileName = fileName;
			DetectCondition = detectCondition;
		}

		/// <summary>
		/// Package id in the bundle's chain.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// File name of the installer in the <see cref="AssetRepository"/>.
		/// </summary>
		public string FileName { get; }

		/// <summary>
		/// Condition that is true when the prerequisite is installed; null to always install it.
		/// </summary>
		public DetectCondition DetectCondition { get; }
	}
}
