using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Lordatec.Framework.Common.NativeLanguageSupport;

/// <summary>
/// Provides helper methods for document api security relevant translation services.
/// </summary>
/// <typeparam name="TContext">A .net type used as translation context.</typeparam>
public static class Tr<
	[SuppressMessage("Minor Code Smell", "S2326:Unused type parameters should be removed",
		Justification = "Used by translation transformation")]
	TContext>
{
	/// <summary>
	/// The translator is made once per context type on first use; replacing
	/// TranslatorRegistry.Creator later does not affect contexts already resolved.
	/// </summary>
	private static readonly Lazy<ITranslateString> Translator = new (TranslatorRegistry.GetOrCreateTranslatorFor<TContext>,
		LazyThreadSafetyMode.ExecutionAndPublication);

	/// <summary>
	/// Gets the nls <see cref="ITranslateString" />.
	/// </summary>
	public static ITranslateString Nls => Translator.Value;
}
