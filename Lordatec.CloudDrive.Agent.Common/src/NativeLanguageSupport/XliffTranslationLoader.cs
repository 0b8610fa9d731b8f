using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;

/// <summary>
/// Reads XLIFF 1.2. Only trans-units in that namespace are seen; elements in other namespaces are
/// ignored.
/// </summary>
public sealed class XliffTranslationLoader : TranslationsCache.ILoadTranslations
{
	private static readonly XNamespace XliffNamespace = "urn:oasis:names:tc:xliff:document:1.2";
	private static readonly XName TransUnitElementName = XliffNamespace + "trans-unit";
	private static readonly XName SourceElementName = XliffNamespace + "source";
	private static readonly XName TargetElementName = XliffNamespace + "target";

	private Func<string, Stream?> _getResource;

	public XliffTranslationLoader(Func<string, Stream?> getResource)
	{
		_getResource = getResource;
	}

	public XliffTranslationLoader(Assembly resourceAssembly) : this(resourceAssembly.GetManifestResourceStream)
	{ }

	/// <summary>
	/// Loads translations from the xlf resource for the given 'language' into the 'translations' dictionary.
	/// </summary>
	public Dictionary<string, string> LoadTranslations(string language)
	{
		// check for supported language
		Check.Argument(NativeLanguageSupportExtensions.SupportedLanguages.Contains(language), $"language '{language}' is not supported.");

		// The manifest resource name must match exactly, for example "de.xlf".
		var languageXlf = language + ".xlf";
		var languageXlfStream = _getResource(languageXlf);
		Check.State(languageXlfStream is not null, "Xliff resource missing for language '" + language + "'");

		var translations = new Dictionary<string, string>();
		foreach (var transUnit in XElement.Load(languageXlfStream!).Descendants(TransUnitElementName)) {
			var id = transUnit.Attribute("id")?.Value;
			var xSrc = transUnit.Element(SourceElementName);
			var xTarget = transUnit.Element(TargetElementName);
			// Empty targets are skipped, so the lookup falls back to the untranslated source.
			if (xSrc != null && xTarget != null && !string.IsNullOrEmpty(xTarget.Value)) {
				// When several units share a source, the last one in the file wins.
				translations[UnEscapeSource(xSrc.Value)] = xTarget.Value;
			}
			// This runs after the source entry, so a unit's id key overrides a matching source
			// key. An id in "context:source" form matches the cache's first lookup.
			if (id != null && xTarget != null && !string.IsNullOrEmpty(xTarget.Value)) {
				// Overwrite based on the unique Resource Name/Key ("id" attribute of a trans-unit).
				// This avoids conflicts or incorrect translations if a source appears in different contexts.
				translations[UnEscapeSource(id)] = xTarget.Value;
			}
		}
		return translations;
	}

	/// <summary>
	/// Only keys are unescaped. Targets keep their text, so the two-character "\n" in a source
	/// becomes a newline.
	/// </summary>
	private static string UnEscapeSource(string xSrc)
	{
		return xSrc.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t");
	}
}
