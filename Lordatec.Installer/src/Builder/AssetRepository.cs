using System.IO;
using Lordatec.Installer.Provider;

namespace Lordatec.Installer.Builder
{
	/// <summary>
	/// The folder the prerequisite installers are taken from when the bundle is built.
	/// </summary>
	public sealed class AssetRepository
	{
		private readonly string _directory;
		private readonly ILogInstaller _log;

		/// <summary>
		/// Initializes a new instance of the <see cref="AssetRepository"/> class.
		/// </summary>
		/// <param name="directory">Folder holding the installers.</param>
		/// <param name="log">Logger, or null.</param>
		public AssetRepository(string directory, ILogInstaller log)
		{
			_directory = directory;
			_log = log;
		}

		/// <summary>
		/// Full path of the asset's installer.
		/// </summary>
		public string GetAssetPath(Asset asset)
		{
			string path = Path.GetFullPath(Path.Combine(_directory, asset.FileName));
			_log?.Info($"Asset {asset.Id}: {path}");
			return path;
		}
	}
}
