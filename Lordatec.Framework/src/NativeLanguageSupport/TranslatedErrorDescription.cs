/*
 * Wraps text that is already in the target language as an error description. ToString returns that
 * text unchanged, with no further translation.
 */
namespace Lordatec.Framework.NativeLanguageSupport;

[Immutable]
public sealed class TranslatedErrorDescription : IDescribeError
{
    public string AlreadyTranslatedText { get; }

    public TranslatedErrorDescription(string alreadyTranslatedText)
    {
        AlreadyTranslatedText = alreadyTranslatedText;
    }

    public override string ToString()
    {
        return AlreadyTranslatedText;
    }
}
