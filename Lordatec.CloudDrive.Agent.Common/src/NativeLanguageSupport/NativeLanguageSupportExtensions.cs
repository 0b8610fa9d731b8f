/*
 * Registers the translation services and points the static ValidationContext hook at the
 * container. ConnectTranslatorRegistry separately points TranslatorRegistry.Creator at a built
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Validation;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;

public static class NativeLanguageSupportExtensions
{
	/// <summary>
	/// Shared mutable list read by ActiveCultureProvider and XliffTranslationLoader. A language
	/// missing here falls back to "en" and is rejected by the loader.
	/// </summary>
	public static List<string> SupportedLanguages = ["en", "de", "es", "fr", "it"];
	
	public static IServiceCollection AddNativeLanguageSupport(this IServiceCollection services, Assembly resourceAssembly)
	{
		services.AddTransient(typeof(ITranslateFor<>), typeof(TranslateFor<>));
		services.AddTransient<ITranslate, Translator>();
		services.AddTransient<IProvideActiveCulture, ActiveCultureProvider>();

		// The lambda runs only when invoked, which happens after the singleton below is
		// registered. Each call builds a provider from the collection as it stands at that moment.
		ValidationContext.TranslationServiceFactory = () => services.BuildServiceProvider().GetRequiredService<ITranslateValidationMessages>();
		services.AddSingleton<ITranslateValidationMessages, TranslateValidationMessages>();

		services.AddSingleton<TranslationsCache>();
		services.AddSingleton<TranslationsCache.ILoadTranslations>(_ => new XliffTranslationLoader(resourceAssembly));
		// Translator's cache resolves to the same TranslationsCache singleton, so all translators
		// share one set of loaded languages.
		services.AddSingleton<Translator.ICacheTranslations>(s=>s.GetRequiredService<TranslationsCache>());

		return services;
	}

	public static IServiceProvider ConnectTranslatorRegistry(this IServiceProvider serviceProvider)
	{
		TranslatorRegistry.Creator = type =>
		{
			var instanceType = typeof(ITranslateFor<>).MakeGenericType(type);
			return (ITranslateString)serviceProvider.GetRequiredService(instanceType);
		};

		return serviceProvider;
	}
}
