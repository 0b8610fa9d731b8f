/*
 * Adds indexers that translate a source string, optionally with format arguments and without a
 * context.
 */
namespace Lordatec.Framework.Common.NativeLanguageSupport
{
    public interface ITranslateString : ITranslate
    {
        string this[string source] { get; }

        string this[string source, params object[] additionalArguments] { get; }
    }
}
