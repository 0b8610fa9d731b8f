/*
 * Carries the member name and shared items for one validation call, and formats its messages.
 * Formatting is delegated to a process-wide translation service whenever the static factory
 * supplies one.
 */
namespace Lordatec.Framework.Validation;

[Immutable]
public sealed class ValidationContext
{
    public static Func<ITranslateValidationMessages?> TranslationServiceFactory { private get; set; } = () => null;

    public string TranslateValidationMessage(string validationMessage, params object[] additionalArguments)
    {
        // The factory is called for every message, and a translator receives an empty key. When
        // the factory returns null, the text is formatted with string.Format. If formatting
        // throws, the text is returned unformatted, so a template like "Port {0" comes back as is.
        var translateValidationMessages = TranslationServiceFactory();
        if (translateValidationMessages != null)
            return translateValidationMessages.TranslateValidationMessage(string.Empty, validationMessage, additionalArguments);

        try
        {
            return string.Format(validationMessage, additionalArguments);
        }
        catch
        {
            return validationMessage;
        }
    }

    public ValidationContext()
    {
        Items = new Dictionary<object, object>();
        MemberName = "Test";
    }

    public ValidationContext(string memberName, IDictionary<object, object> items)
    {
        Items = items;
        MemberName = memberName;
    }

    public string MemberName { get; }

    public IDictionary<object, object> Items { get; }
}
