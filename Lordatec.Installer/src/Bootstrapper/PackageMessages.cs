namespace Lordatec.Installer.Bootstrapper
{
	/// <summary>
	/// Message constants for the prerequisite packages.
	/// </summary>
	public sealed class PackageMessages
	{
		/// <summary>
		/// Message for package deployment started.
		/// </summary>
		public const string DeploymentStarted = "DeploymentStarted";
		/// <summary>
		/// Message for package deployment completed.
		/// </summary>
		public const string DeploymentCompleted = "DeploymentCompleted";
		/// <summary>
		/// A message to inform about the downloading of demo data.
		/// </summary>
		public const string DownloadingDemoData = "Downloading demo data";
	}
}
