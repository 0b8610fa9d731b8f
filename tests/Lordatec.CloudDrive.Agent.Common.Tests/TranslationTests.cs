/*
 * Checks how Translator finds texts in XLIFF. A German file kept in memory is served through a
 * loader that opens only de.xlf. Lookups by context and source must take the context-qualified
 * unit first, then a unit matched by source, format the arguments into the result, and fall back
 * to the source for an empty target or a missing unit. A second test loads the translations
 * embedded in this assembly for each supported language and for ja, and expects the same formatted
 * English text every time.
 */
using System.Globalization;
using System.Text;
using Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Common.Tests;

public class TranslationTests
{
    private const string GermanXlf = """
        <?xml version="1.0" encoding="utf-8"?>
        <xliff version="1.2" xmlns="urn:oasis:names:tc:xliff:document:1.2">
          <file source-language="en" target-language="de" datatype="plaintext" original="test">
            <body>
              <trans-unit id="Dialogs:Save"><source>Save</source><target>Speichern</target></trans-unit>
              <trans-unit id="save"><source>Save</source><target>Sichern</target></trans-unit>
              <trans-unit id="left"><source>{0} files left\nin {1}</source><target>{0} Dateien übrig in {1}</target></trans-unit>
              <trans-unit id="close"><source>Close</source><target></target></trans-unit>
            </body>
          </file>
        </xliff>
        """;

    [Fact]
    public void TranslationIsFoundInTheXlfAndATextWithoutUnitShowsItsSource()
    {
        // Any name other than de.xlf gives null, so only the German file can supply units.
        var loader = new XliffTranslationLoader(name => name == "de.xlf" ? new MemoryStream(Encoding.UTF8.GetBytes(GermanXlf)) : null);
        var translator = new Translator(new TranslationsCache(loader), new ActiveCultureProvider("de"));

        // The unit whose id is "context:source" wins over the one matched by its source alone.
        Assert.Equal("Speichern", translator.TranslateStringFormat("Dialogs", "Save"));
        Assert.Equal("Sichern", translator.TranslateStringFormat("Reports", "Save"));
        // In the raw string the xlf source holds a backslash followed by n, while this argument
        // holds a real newline, so the test expects the two to match; the target is then formatted
        // with 3 and "C:".
        Assert.Equal("3 Dateien übrig in C:", translator.TranslateStringFormat("Reports", "{0} files left\nin {1}", 3, "C:"));
        // An empty target and a text without a unit both fall back to the source.
        Assert.Equal("Close", translator.TranslateStringFormat("Reports", "Close"));
        // No unit exists, so the source itself is formatted: "Not translated {0}" with 7 gives
        // "Not translated 7".
        Assert.Equal("Not translated 7", translator.TranslateStringFormat("Reports", "Not translated {0}", 7));
    }

    [Fact]
    public void ShippedTranslationsLoadForEverySupportedLanguage()
    {
        // This assembly embeds the tray's en/de/es/fr/it.xlf, as the tray's own assembly does.
        var services = new ServiceCollection().AddNativeLanguageSupport(typeof(TranslationTests).Assembly).BuildServiceProvider();
        // The loop sets the process-wide current culture, so the old one is kept here and put back
        // in finally for the tests that follow.
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // "ja" is appended as a culture outside the supported list.
            foreach (var language in NativeLanguageSupportExtensions.SupportedLanguages.Append("ja"))
            {
                CultureInfo.CurrentCulture = new CultureInfo(language);
                // The cast exposes the indexer that takes a format text and its arguments.
                var nls = (Lordatec.Framework.Common.NativeLanguageSupport.ITranslateString)services.GetRequiredService<ITranslateFor<TranslationTests>>();
                Assert.Equal("VistaSoft version 4.0.11 or higher is missing", nls["VistaSoft version {0} or higher is missing", "4.0.11"]);
            }
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
