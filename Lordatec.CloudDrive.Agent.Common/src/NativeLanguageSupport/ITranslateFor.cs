using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;

/// <summary>
/// Translates with the context taken from TContext (TranslateFor&lt;TContext&gt;).
/// </summary>
public interface ITranslateFor<TContext> : ITranslateString
{
}
