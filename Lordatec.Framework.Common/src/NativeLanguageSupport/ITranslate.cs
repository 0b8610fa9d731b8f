/*
 * Translates a source string within a context and formats it with extra arguments.
 */
namespace Lordatec.Framework.Common.NativeLanguageSupport
{
    public interface ITranslate
    {
        string TranslateStringFormat(string context, string source, params object[] additionalArguments);
    }
}
