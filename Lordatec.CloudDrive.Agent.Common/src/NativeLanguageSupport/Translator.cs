/*
 * Translates a string into the language fixed at construction. It falls back to the source itself
 * when the cache has no entry, then fills in the arguments.
 */
using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;

public class Translator : ITranslate
{
	public interface ICacheTranslations
	{
		string? GetTranslationData(string language, string context, string source);
	}

	private readonly ICacheTranslations _cache;
	private readonly string _activeLanguage;

	public Translator(ICacheTranslations cacheTranslations, IProvideActiveCulture activeCulture)
	{
		_cache = cacheTranslations;
		_activeLanguage = activeCulture.ActiveLanguage;
	}

	public string TranslateStringFormat(string context, string source, params object[] additionalArguments)
	{
		var localized = _cache.GetTranslationData(_activeLanguage, context, source);
		if (localized is null) {
			localized = source;
		}
		// Formatting runs even without arguments, so braces in the text are treated as
		// placeholders; "{0} files" with 3 gives "3 files".
		localized = string.Format(localized, additionalArguments);
		
		return localized;
	}
}
