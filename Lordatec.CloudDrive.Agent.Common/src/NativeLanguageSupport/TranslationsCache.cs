/*
 * Keeps one dictionary of translations per language, filled by the loader on that language's first
 * request. All lookups run under one lock.
 */
using System.Collections.Generic;
using Lordatec.Framework.Common;

namespace Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;

public sealed class TranslationsCache : Translator.ICacheTranslations
{
	public interface ILoadTranslations
	{
		Dictionary<string, string> LoadTranslations(string language);
	}

	private ILoadTranslations _reader;
	private readonly Dictionary<string, Dictionary<string, string>> _caches;
	private readonly object _mutex;

	public TranslationsCache(ILoadTranslations reader)
	{
		_reader = reader;
		_caches = [];
		_mutex = new object();
	}

	public string? GetTranslationData(string language, string context, string source)
	{
		string stringKey = $"{context}:{source}";

		lock (_mutex) {

			var languageCache = _caches.GetOrAdd(language, _reader.LoadTranslations);

			// The context-qualified key wins over the plain source: for context "Login" and source
			// "Save", it tries "Login:Save", then "Save", and otherwise returns null.
			return languageCache.TryGetValue(stringKey, out var result) || languageCache.TryGetValue(source, out result)
				? result : null;
		}
	}
}
