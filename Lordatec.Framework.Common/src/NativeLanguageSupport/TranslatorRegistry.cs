using System.Collections.Concurrent;
using System.Reflection;

namespace Lordatec.Framework.Common.NativeLanguageSupport;

/// <summary>
/// Provides a global point for redirecting the Lordatec.Framework.Common.NativeLanguageSupport.Tr.
/// </summary>
public static class TranslatorRegistry
{
	/// <summary>
	/// A delegate which creates <see cref="ITranslate" /> for a given context type.
	/// </summary>
	/// <param name="contextType">The context type.</param>
	/// <returns>A implementation of <see cref="ITranslate" />.</returns>
	public delegate object CreateTranslatorForContextType(Type contextType);

	/// <summary>
	/// Gets or sets the <see cref="CreateTranslatorForContextType" />.
	/// </summary>
	public static CreateTranslatorForContextType Creator { get; set; } = CreateDummyTranslator;

	/// <summary>
	/// Resets the registry.
	/// </summary>
	public static void Reset()
	{
		// Only new contexts are affected; translators already held by Tr are kept.
		Creator = CreateDummyTranslator;
	}

	/// <summary>
	/// Determines whether <paramref name="toCheck" /> is the dummy translation for <paramref name="source" />.
	/// </summary>
	/// <typeparam name="TContext">The type of the context.</typeparam>
	/// <param name="toCheck">The string to check.</param>
	/// <param name="source">The source string.</param>
	/// <returns>
	/// <c>true</c> if the specified string is the dummy translation; otherwise, <c>false</c>.
	/// </returns>
	public static bool IsDummyTranslationFor<TContext>(string toCheck, string source)
	{
		// Compares against the unformatted indexer output, so it fits only translations made
		// without arguments.
		return DummyTranslator<TContext>.Instance[source] == toCheck;
	}

	internal static ITranslateString GetOrCreateTranslatorFor<TContext>()
	{
		// The cast throws InvalidCastException if a custom Creator returns something that is not
		// an ITranslateString.
		return (ITranslateString)Creator(typeof(TContext));
	}

	/// <summary>
	/// Default method which provides dummy <see cref="DummyTranslator{T}" />-instances.
	/// </summary>
	/// <param name="contextType">The context type, which do not need to be orthogonal to the returned instances.</param>
	/// <returns>Instance of the <see cref="DummyTranslator{T}" /> for <paramref name="contextType" />.</returns>
	public static ITranslateString CreateDummyTranslator(Type contextType)
	{
		var dummyType = typeof(DummyTranslator<>).MakeGenericType(contextType);
		// The field is looked up by name, so renaming Instance breaks this at run time with a null
		// reference.
		var instance = dummyType.GetField("Instance", BindingFlags.Public | BindingFlags.Static)!.GetValue(null);
		return (ITranslateString)instance!;
	}

	/// <summary>
	/// Dummy translator which prefixes the source string with its context.
	/// </summary>
	/// <typeparam name="T">The type of the context.</typeparam>
	private class DummyTranslator<T> : ITranslateString
	{
		private DummyTranslator()
		{
		}

		/// <summary>
		/// Gets the dummy <see cref="ITranslateString" />-instance.
		/// </summary>
		// This is a Singleton :-(
		public static readonly DummyTranslator<T> Instance = new ();

		/// <summary>
		/// Output example: for context type A.B and source Hello the result is Nls(A.B):Hello,
		/// which keeps untranslated text visible.
		/// </summary>
		public string this[string source] => "Nls(" + typeof(T).FullName + "):" + source;

		string ITranslateString.this[string source, params object[] additionalArguments] =>
			"Nls(" + typeof(T).FullName + "):" + string.Format(source, additionalArguments);

		string ITranslate.TranslateStringFormat(string context, string source, params object[] additionalArguments) =>
			"Nls(" + context + "):" + string.Format(source, additionalArguments);	}
}
