/*
 * A validation rule that compares a value against a lower bound of type long, DateTime or double,
 * chosen by the constructor overload. Null or whitespace-only text passes only when Required is
 * false, and otherwise fails with the bound in the message. Any other value is converted with
 * Convert to the bound's type before the comparison. A failure produces a translated message that
 * names the bound.
 */
using System.ComponentModel.DataAnnotations;
using Lordatec.Framework.Attributes;

namespace Lordatec.Framework.Validation;

[AttributeUsage(AttributeTargets.Property)]
[Immutable]
public sealed class MinValueAttribute : ValidationAttribute
{
    public MinValueAttribute()
    {
        // Minimum stays null and Required stays false here. As a result, null passes and no typed
        // branch matches in IsValid, so every value is accepted.
        OperandType = typeof(object);
    }

    public MinValueAttribute(double minimum, bool required = true)
    {
        Minimum = minimum;
        Required = required;
        OperandType = typeof(double);
    }

    public MinValueAttribute(DateTime minimum, bool required = true)
    {
        Minimum = minimum;
        Required = required;
        OperandType = typeof(DateTime);
    }

    public MinValueAttribute(long minimum, bool required = true)
    {
        Minimum = minimum;
        Required = required;
        OperandType = typeof(long);
    }

	[DoNotSerialize]
	public Type OperandType { get; }

    public object? Minimum { get; }

    public bool Required { get; }

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        var message = MarkForNls.Nls["Value must be at least {0}"];

        // The message template is shared by the null, blank, below-bound and unparsable cases, so
        // callers cannot tell them apart by text.
        if (value == null)
        {
            if (Required == false)
                return ValidationResult.Success;

            var errorMessageTranslated = validationContext.TranslateValidationMessage(message, Minimum);
            return new ValidationResult(errorMessageTranslated, validationContext.MemberName.AsIEnumerable());
        }

        // Blank text is handled like null, so a string such as "  " never reaches Convert.
        if (value is string asString && string.IsNullOrWhiteSpace(asString))
        {
            if (Required == false)
                return ValidationResult.Success;

            var errorMessageTranslated = validationContext.TranslateValidationMessage(message, Minimum);
            return new ValidationResult(errorMessageTranslated, validationContext.MemberName.AsIEnumerable());
        }

        // The branch follows the runtime type of Minimum, not of value; values Convert cannot turn
        // into that type, such as non-numeric text, fail validation.
        try
        {
        if (Minimum is long minimumLongValue)
        {
            // Convert.ToInt64 rounds fractional input to the nearest even integer. With minimum 5,
            // the value 4.5 becomes 4 and fails, while 4.6 becomes 5 and passes.
            if (Convert.ToInt64(value) < minimumLongValue)
            {
                var errorMessageTranslated = validationContext.TranslateValidationMessage(message, minimumLongValue);
                return new ValidationResult(errorMessageTranslated, validationContext.MemberName.AsIEnumerable());
            }
        }
        else if (Minimum is DateTime minimumDateTime)
        {
            if (Convert.ToDateTime(value) < minimumDateTime)
            {
                var errorMessageTranslated = validationContext.TranslateValidationMessage(message, minimumDateTime);
                return new ValidationResult(errorMessageTranslated, validationContext.MemberName.AsIEnumerable());
            }
        }
        else if (Minimum is double minimumDouble)
        {
            var input = Convert.ToDouble(value);
            // NaN needs its own check: every comparison with NaN is false, so the less-than test
            // below would let it pass.
            if (double.IsNaN(input))
            {
                var notANumberMessage = validationContext.TranslateValidationMessage(MarkForNls.Nls["Value must be a number."]);
                return new ValidationResult(notANumberMessage, validationContext.MemberName.AsIEnumerable());
            }

            if (input < minimumDouble)
            {
                var errorMessageTranslated = validationContext.TranslateValidationMessage(message, minimumDouble);
                return new ValidationResult(errorMessageTranslated, validationContext.MemberName.AsIEnumerable());
            }
        }
        }
        catch (FormatException)
        {
            // This catch is reached for text that Convert cannot parse, such as "abc". Other
            // exceptions from Convert, such as InvalidCastException, are not caught here.
            return new ValidationResult(validationContext.TranslateValidationMessage(message, Minimum), validationContext.MemberName.AsIEnumerable());
        }

        // Also reached when Minimum is null or of none of the three bound types.
        return ValidationResult.Success;
    }
}
