/*
 * Translates validation messages by passing the context, message and arguments straight to the
 * injected translator's TranslateStringFormat, so validation text follows the same lookup and
 * formatting as other strings.
 */
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Validation;

namespace Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;

public sealed class TranslateValidationMessages : ITranslateValidationMessages
{
	private readonly ITranslate _translator;
		
	public TranslateValidationMessages(ITranslate translator)
	{
		_translator = translator;
	}
	
	string ITranslateValidationMessages.TranslateValidationMessage(string context, string validationMessage, params object[] additionalArguments)
	{
		return _translator.TranslateStringFormat(context, validationMessage, additionalArguments);
	}
}
