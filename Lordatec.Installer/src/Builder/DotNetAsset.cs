namespace Lordatec.Installer.Builder
{
	/// <summary>
	/// A .NET runtime installer; it is installed with the .NET installers' switches.
	/// </summary>
	public sealed class DotNetAsset : Asset
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DotNetAsset"/> class.
		/// </summary>
		public DotNetAsset(string id, string packageName, string version, string fileName, string downloadUrl, DetectCondition detectCondition)
			: base(id, packageName, version, fileName, downloadUrl, detectCondition)
		{
		}
	}
}
