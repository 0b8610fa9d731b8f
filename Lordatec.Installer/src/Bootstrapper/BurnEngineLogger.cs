using Lordatec.Installer.Provider;
using WixToolset.Mba.Core;

namespace Lordatec.Installer.Bootstrapper
{
	/// <summary>
	/// Realisation of the <see cref="ILogInstaller"/> interface using <see cref="IEngine"/> as the logger.
	/// </summary>
	public sealed class BurnEngineLogger : ILogInstaller
	{
		/// <summary>
		/// Every message goes through Burn, so it shows up in the bundle log and not in any
		/// separate file.
		/// </summary>
		private readonly IEngine _engine;

		/// <summary>
		/// Initializes a new instance of the <see cref="BurnEngineLogger"/> class.
		/// </summary>
		public BurnEngineLogger(IEngine engine)
		{
			_engine = engine;
		}

		/// <inheritdoc />
		public void Error(string message)
		{
			_engine.Log(LogLevel.Error, message);
		}

		/// <inheritdoc />
		public void Info(string message)
		{
			// Info maps to the Standard level, not to Verbose.
			_engine.Log(LogLevel.Standard, message);
		}
	}
}
