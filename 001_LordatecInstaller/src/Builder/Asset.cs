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
			PackageName = packageName;
			Version = version;
			FileName = fileName;
			DownloadUrl = downloadUrl;
			DetectCondition = detectCondition;
		}

		/// <summary>
		/// Package id in the bundle's chain.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// Name of the product the installer installs (e.g. "aspnetcore-runtime").
		/// </summary>
		public string PackageName { get; }

		/// <summary>
		/// Version the installer installs.
		/// </summary>
		public string Version { get; }

		/// <summary>
		/// File name of the installer in the <see cref="AssetRepository"/>.
		/// </summary>
		public string FileName { get; }

		/// <summary>
		/// Where the installer is published, if known.
		/// </summary>
		public string DownloadUrl { get; }

		/// <summary>
		/// Condition that is true when the prerequisite is installed; null to always install it.
		/// </summary>
		public DetectCondition DetectCondition { get; }
	}
}
