/*
 * Picks the UI language: the given language, or else the current thread culture's two-letter code.
 * It returns that code only if it is listed as supported and otherwise returns "en", so "pt"
 * yields "en".
 */
using System.Threading;

namespace Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;

public sealed class ActiveCultureProvider : IProvideActiveCulture
{
	private readonly string _activeBrowserLanguage;

	public ActiveCultureProvider(string? activeBrowserLanguage = null)
	{
		_activeBrowserLanguage = activeBrowserLanguage ?? Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
	}

	public string ActiveLanguage
	{
		get { return NativeLanguageSupportExtensions.SupportedLanguages.Contains(_activeBrowserLanguage) ? _activeBrowserLanguage : "en"; }
	}
}
