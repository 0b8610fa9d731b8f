/*
 * A validation rule that requires a string of at least MinimumLength characters. The constructor
 * rejects negative lengths through Check.ArgumentRange.
 */
using System.ComponentModel.DataAnnotations;

namespace Lordatec.Framework.Validation;

[AttributeUsage(AttributeTargets.Property)]
[Immutable]
public sealed class MinLengthAttribute : ValidationAttribute
{
    public MinLengthAttribute(int minimumLength)
    {
        Check.ArgumentRange(minimumLength >= 0, nameof(minimumLength));
        MinimumLength = minimumLength;
    }

    public int MinimumLength { get; }

    protected override ValidationResult? IsValid(object value, ValidationContext validationContext)
    {
        // A zero minimum accepts anything, including null and non-string values, because it is
        // checked before the type test.
        if (MinimumLength == 0)
            return ValidationResult.Success;

        // With a positive minimum, null and non-strings fail. For example, with minimum 3, "abc"
        // passes while "ab" and 42 both fail.
        if (value is string asString && asString.Length >= MinimumLength)
            return ValidationResult.Success;

        var message = MarkForNls.Nls["Value must be a string with {0} or more characters"];

        var errorMessageTranslated = validationContext.TranslateValidationMessage(message, MinimumLength);
        return new ValidationResult(errorMessageTranslated, validationContext.MemberName.AsIEnumerable());
    }
}
