using Lordatec.Installer.Provider;
using WixToolset.Mba.Core;

namespace Lordatec.Installer.Bootstrapper
{
	/// <summary>
	/// Implementation details for the bootstrapper BurnEngine.
	/// </summary>
	public abstract class CustomBootstrapper : BootstrapperApplication
	{
		/// <summary>
		/// <inheritdoc />
		/// </summary>
		protected CustomBootstrapper(IEngine engine, IBootstrapperCommand command)
			: base(engine)
		{
			// Log stays null until Run is called, so the variable accessors throw a
			// NullReferenceException if used before then.
			Command = command;
		}

		/// <summary>
		/// The current installer command.
		/// </summary>
		public IBootstrapperCommand Command { get; }

		/// <summary>
		/// Bootstrapper engine.
		/// </summary>
		public IEngine Engine => engine;

		/// <summary>
		/// Serivces to log messages during execution.
		/// </summary>
		protected ILogInstaller Log { get; private set; }

		/// <summary>
		/// Installer/uninstaller language.
		/// </summary>
		protected string Language
		{
			// Each get and set writes a line to the log, so a Burn variable read through a
			// property is always traced.
			get => GetStringVariable("LANGUAGE");
			set => SetStringVariable("LANGUAGE", value);
		}

		/// <summary>
		/// Variable for the main application and data directory. Mutualy exclusive with <see cref="DataDir"/>.
		/// </summary>
		protected string InstallDir
		{
			get => GetStringVariable("INSTALLDIR");
			set => SetStringVariable("INSTALLDIR", value);
		}

		/// <summary>
		/// Variable for the data exclusive data directory. Mutualy exclusive with <see cref="InstallDir"/>
		/// </summary>
		protected string DataDir
		{
			get => GetStringVariable("DATADIR");
			set => SetStringVariable("DATADIR", value);
		}

		/// <summary>
		/// The source of the installer.
		/// </summary>
		protected string WixBundleSource
		{
			// The property name differs from the Burn variable it wraps, WixBundleOriginalSource.
			get => GetStringVariable("WixBundleOriginalSource");
			set => SetStringVariable("WixBundleOriginalSource", value);
		}

		/// <inheritdoc />
		protected override void Run()
		{
			// The logger must be set first, because anything Run does that reads a variable logs
			// through Log.
			Log = new BurnEngineLogger(Engine);
			// The derived installer assembly is listed before this library's assembly, so its
			// translations probably come first.
			Translator.InitializeTranslator(
				new EmbeddedXliffTranslationProvider(GetType().Assembly), // Installer
				new EmbeddedXliffTranslationProvider(typeof(CustomBootstrapper).Assembly)); // Lordatec.Installer
			// Resources come only from the derived installer assembly, not from this library.
			EmbeddedResources.Initialize(new EmbeddedResourceProvider(GetType().Assembly));
		}

		/// <summary>
		/// Get a string variable from the runtime environment.
		/// </summary>
		/// <param name="name">Name of the variable.</param>
		protected string GetStringVariable(string name)
		{
			string value = Engine.GetVariableString(name);
			// The value is logged in plain text, so secret values also reach the log.
			Log.Info($"{nameof(GetStringVariable)} from '{name}' : '{value}");
			return value;
		}

		/// <summary>
		/// Set a string variable from the runtime environment.
		/// </summary>
		/// <param name="name">Name of the variable.</param>
		/// <param name="value">Value of the variable.</param>
		/// <param name="formatted">Shall the value be formated.</param>
		protected void SetStringVariable(string name, string value, bool formatted = false)
		{
			Log.Info($"{nameof(SetStringVariable)} '{name}' to value '{value}");
			Engine.SetVariableString(name, value, formatted);
		}
	}
}
