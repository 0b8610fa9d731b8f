using System.Collections.Concurrent;

namespace Lordatec.Framework.Common.NativeLanguageSupport;

/// <summary>
/// Contains extension methods for <see cref="ITranslate" />.
/// </summary>
public static class TranslateExtension
{
	/// <summary>
	/// Translates the natural language of <see cref="ITranslatableText.NlsMessage" />.
	/// see <seealso cref="ITranslate.TranslateStringFormat" />.
	/// </summary>
	/// <param name="service">Service instance which performs the translation.</param>
	/// <param name="text">Contains translatable string.</param>
	/// <returns>Translated string if <see cref="ITranslate.NlsState" /> is not <see cref="NativeLanguageSupportState.None" />; otherwise an exception is thrown if in debug mode.</returns>
	public static string? Translate(this ITranslate service, ITranslatableText? text)
	{
		Check.ArgumentNotNull(service, nameof(service));

		// Null text gives null instead of throwing, while a null service always throws.
		if (text != null)
			return service.TranslateStringFormat(text.NlsContext, text.NlsMessage, text.NlsParameters);
		return null;
	}

	/// <summary>
	/// Translates <see cref="ErrorDescription" />.
	/// see <seealso cref="ITranslate.TranslateStringFormat" />.
	/// </summary>
	/// <param name="service">Service instance which performs the translation.</param>
	/// <param name="text">Error description which contains translatable string.</param>
	/// <returns>Translated string with <see cref="ErrorDescription.ErrorNumber" /> if <see cref="ITranslate.NlsState" /> is not <see cref="NativeLanguageSupportState.None" />; otherwise an exception is thrown if in debug mode.</returns>
	public static string? Translate(this ITranslate service, ErrorDescription text)
	{
		return Translate(service, (ITranslatableText)text);
	}

	/// <summary>
	/// Translates <see cref="IDescribeError.ErrorDescription" />.
	/// </summary>
	/// <param name="service">Service instance which performs the translation.</param>
	/// <param name="text">Error description which contains translatable string.</param>
	/// <returns>
	/// Concatenates translated <see cref="ErrorDescription"/> and <see cref="ErrorDescription.OriginalMessage"/> if present.
	/// </returns>
	public static string? Translate(this ITranslate service, IDescribeError? text)
	{
		Check.ArgumentNotNull(service, nameof(service));
		if (text == null)
			return null;

		// Errors that are not translatable fall back to ToString, so their text stays
		// untranslated.
		if (text is ITranslatableText t)
			return service.Translate(t);

		return text.ToString();
	}

	/// <summary>
	/// Translates the natural language of <paramref name="source" />.
	/// see <seealso cref="ITranslate.TranslateStringFormat" />.
	/// </summary>
	/// <typeparam name="TContext">Create context with this type.</typeparam>
	/// <param name="service">Service instance which performs the translation.</param>
	/// <param name="source">Source string to translate.</param>
	/// <returns>Translated string if <see cref="ITranslate.NlsState" /> is not <see cref="NativeLanguageSupportState.None" />; otherwise an exception is thrown if in debug mode.</returns>
	public static string TranslateString<TContext>(this ITranslate service, string source)
	{
		Check.ArgumentNotNull(service, nameof(service));

		return service.TranslateStringFormat(MkNlsContextFromType<TContext>(), source);
	}

	/// <summary>
	/// Translates the natural language of <paramref name="source" />.
	/// see <seealso cref="ITranslate.TranslateStringFormat" />.
	/// </summary>
	/// <param name="service">Service instance which performs the translation.</param>
	/// <param name="context">Nls context.</param>
	/// <param name="source">Source string to translate.</param>
	/// <returns>Translated string if <see cref="ITranslate.NlsState" /> is not <see cref="NativeLanguageSupportState.None" />; otherwise an exception is thrown if in debug mode.</returns>
	public static string TranslateString(this ITranslate service, string context, string source)
	{
		Check.ArgumentNotNull(service, nameof(service));

		return service.TranslateStringFormat(context, source);
	}

	/// <summary>
	/// Translates the natural language of <paramref name="source" />, placeholders are then eventually replaces.
	/// see <seealso cref="ITranslate.TranslateStringFormat" />.
	/// </summary>
	/// <typeparam name="TContext">Create context with this type.</typeparam>
	/// <param name="service">Service instance which performs the translation.</param>
	/// <param name="source">Source string to translate.</param>
	/// <param name="additionalArguments">Additional arguments to replace in context.</param>
	/// <returns>Translated string if <see cref="ITranslate.NlsState" /> is not <see cref="NativeLanguageSupportState.None" />; otherwise an exception is thrown if in debug mode.</returns>
	/// <exception cref="System.ArgumentException">
	/// <paramref name="service" /> is <c>null</c>.
	/// </exception>
	public static string TranslateStringFormat<TContext>(this ITranslate service, string source,
		params object[] additionalArguments)
	{
		Check.ArgumentNotNull(service, nameof(service));

		return service.TranslateStringFormat(MkNlsContextFromType<TContext>(), source, additionalArguments);
	}

	/// <summary>
	/// Creates the nls context from the supplied type usable in overridden translate methods with parameter <c>context</c>.
	/// </summary>
	/// <typeparam name="T">Type from which to create the context.</typeparam>
	/// <returns>String with content from the namespace of the supplied type (subset of the namespace).</returns>
	public static string MkNlsContextFromType<T>()
	{
		return MkNlsContextFromType(typeof(T));
	}

	/// <summary>
	/// Creates the nls context from the supplied type usable in overridden translate methods with parameter <c>context</c>.
	/// </summary>
	/// <param name="type">Type from which to create the context.</param>
	/// <returns>String with content from the namespace of the supplied type (subset of the namespace).</returns>
	public static string MkNlsContextFromType(Type type)
	{
		return ContextCache.GetOrAdd(type, t =>
		{
			// The result is cached per type for the whole process, so the namespace rules below
			// must stay stable at run time.
			var result = t.Namespace ?? string.Empty;

			// Drops the first three namespace segments; for example
			// Lordatec.DigitalDiagnostics.Core.Ui.Views becomes Ui.Views.
			if (result.StartsWith("Lordatec.DigitalDiagnostics."))
				return string.Join(".", result.Split('.').Skip(3));

			// Drops the first two segments; for example Lordatec.Framework.Common.Json becomes
			// Common.Json.
			if (result.StartsWith("Lordatec.Framework."))
				return string.Join(".", result.Split('.').Skip(2));

			return result;
		});
	}
	private static readonly ConcurrentDictionary<Type, string> ContextCache = new ();
}
