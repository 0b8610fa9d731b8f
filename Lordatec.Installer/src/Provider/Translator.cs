using System.Globalization;
using System.Linq;

namespace Lordatec.Installer.Provider
{
	/// <summary>
	/// Translates the installer's English messages into the active culture, through the providers given at start.
	/// </summary>
	public sealed class Translator
	{
		private static IProvideInstallerTranslation[] _providers = [];

		/// <summary>
		/// The installer's one translator.
		/// </summary>
		public static Translator Nls { get; } = new Translator();

		/// <summary>
		/// The culture messages are translated into.
		/// </summary>
		public CultureInfo ActiveCulture { get; set; } = CultureInfo.CurrentUICulture;

		/// <summary>
		/// Sets the providers; the first that knows a message translates it.
		/// </summary>
		public static void InitializeTranslator(params IProvideInstallerTranslation[] providers)
		{
			_providers = providers;
		}

		/// <summary>
		/// The translated message, or the message itself when no provider knows it; with arguments, the
		/// result is formatted with them.
		/// </summary>
		public string this[string source, params object[] arguments]
		{
			get
			{
				string message = _providers.Select(p => p.GetTranslation(ActiveCulture, source)).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? source;
				return arguments.Length == 0 ? message : string.Format(ActiveCulture, message, arguments);
			}
		}
	}
}
