using System.Globalization;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Initializes components.
/// </summary>
public static class ComponentInitializer
{
    /// <summary>
    /// Loads initial settings for components.
    /// This method must be awaited before using any components.
    /// </summary>
    /// <param name="runtime">The JS runtime.</param>
    /// <param name="defaultCulture">The default culture.</param>
    /// <param name="translations">The component translations.</param>
    public static async Task Configure
    (
        IJSRuntime runtime,
        CultureInfo defaultCulture,
        ComponentTranslations translations
    )
    {
        // Stored before the interop calls, so the translations are set even if a call fails.
        Translations = translations;

        var dateFieldConfig = new
        {
            translations.Week,
            translations.Calendar,
            translations.Clear,
            translations.Today,
            translations.Cancel,
            Culture = defaultCulture.Name,
            Patterns = defaultCulture.DateTimeFormat.GetAllDateTimePatterns('d'),
        };

        // GetAllDateTimePatterns('d') passes every short-date pattern of the culture, not only the
        // default one.
        await runtime.InvokeVoidAsync("lordatecSetDateFieldConfiguration", dateFieldConfig);
        await runtime.InvokeVoidAsync("lordatecSetNumberFieldDecimalSeparator", defaultCulture.NumberFormat.NumberDecimalSeparator);

        // Fallback if no translations are provided
        translations.OverflowButtonTooltip ??= "Show more";
    }

    /// <summary>
    /// Starts as a default instance, so components used before Configure read the built-in strings.
    /// </summary>
    internal static ComponentTranslations Translations { get; private set; } = new();
}
