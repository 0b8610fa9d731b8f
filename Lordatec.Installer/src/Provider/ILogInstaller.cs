namespace Lordatec.Installer.Provider
{
	/// <summary>
	/// Abstraction for logging information of the installer. Needed since there are two possible different hosts for the application WPF/Console.
	/// </summary>
	public interface ILogInstaller
	{
		/// <summary>
		/// Log an error message.
		/// </summary>
		void Error(string message);
		/// <summary>
		/// Log an information message.
		/// </summary>
		void Info(string message);
	}
}
