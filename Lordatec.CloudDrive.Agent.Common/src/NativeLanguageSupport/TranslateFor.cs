/*
 * Binds translation to a context type: its indexers pass TContext to the translator, while the
 * ITranslate member forwards an explicit context string unchanged.
 */
using Lordatec.Framework;
using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;

public class TranslateFor<TContext> : ITranslateFor<TContext>
{
	private ITranslate _translator;

	public TranslateFor(ITranslate translator)
	{
		_translator = translator;
	}

	/// <summary>
	/// A null or empty source returns an empty string without reaching the translator.
	/// </summary>
	string ITranslateString.this[string source] => source.IsNullOrEmpty() ? string.Empty : _translator.TranslateString<TContext>(source);

	string ITranslateString.this[string source, params object[] additionalArguments] => source.IsNullOrEmpty() ? string.Empty : _translator.TranslateStringFormat<TContext>(source, additionalArguments);

	string ITranslate.TranslateStringFormat(string context, string source, params object[] additionalArguments)
	{
		// forwarding the call to the default translator
		return _translator.TranslateStringFormat(context, source, additionalArguments);
	}
}
