using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Lordatec.Installer.Provider
{
	/// <summary>
	/// Translations from an assembly's embedded XLIFF 1.2 resources, one per language, named "&lt;language&gt;.xlf"
	/// (e.g. "de.xlf"). A language without a resource has no translations, so its messages stay in English.
	/// </summary>
	public sealed class EmbeddedXliffTranslationProvider : IProvideInstallerTranslation
	{
		private static readonly XNamespace Xliff = "urn:oasis:names:tc:xliff:document:1.2";

		private readonly Assembly _assembly;
		private readonly Dictionary<string, Dictionary<string, string>> _languages = new Dictionary<string, Dictionary<string, string>>();

		/// <summary>
		/// Initializes a new instance of the <see cref="EmbeddedXliffTranslationProvider"/> class.
		/// </summary>
		public EmbeddedXliffTranslationProvider(Assembly assembly)
		{
			_assembly = assembly;
		}

		/// <inheritdoc />
		public string GetTranslation(CultureInfo culture, string source)
		{
			string language = culture.TwoLetterISOLanguageName;
			lock (_languages)
			{
				if (!_languages.TryGetValue(language, out var translations))
				{
					_languages[language] = translations = Load(language);
				}

				return translations.TryGetValue(source, out var translation) ? translation : null;
			}
		}

		private Dictionary<string, string> Load(string language)
		{
			var translations = new Dictionary<string, string>();
			using var stream = _assembly.GetManifestResourceStream(language + ".xlf");
			if (stream == null)
			{
				return translations;
			}

			foreach (var unit in XElement.Load(stream).Descendants(Xliff + "trans-unit"))
			{
				string source = unit.Element(Xliff + "source")?.Value;
				string target = unit.Element(Xliff + "target")?.Value;
				if (source != null && !string.IsNullOrEmpty(target))
				{
					translations[source] = target;
				}
			}

			return translations;
		}
	}
}
