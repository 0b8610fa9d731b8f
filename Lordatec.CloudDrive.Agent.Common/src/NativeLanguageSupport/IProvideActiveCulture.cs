/*
 * Contract exposing the currently active language as a string.
 */
namespace Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;

public interface IProvideActiveCulture
{
    string ActiveLanguage { get; }
}
