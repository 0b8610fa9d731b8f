/*
 * Base class for the framework's validation attributes. Subclasses implement IsValid, which is
 * reached through the explicit IValidationAttributeRule.Validate or through ValidateRuleInContext.
 * The latter builds a ValidationContext from a member name and an item dictionary, then wraps a
 * failing result into a ValidationError.
 */
using System.ComponentModel.DataAnnotations;

namespace Lordatec.Framework.Validation;

public abstract class ValidationAttribute : Attribute, IValidationAttributeRule
{
    public string? ErrorMessage { get; set; }

    protected abstract ValidationResult? IsValid(object? value, ValidationContext context);

    ValidationResult? IValidationAttributeRule.Validate(object? value, ValidationContext context)
    {
        return IsValid(value, context);
    }

    public ValidationError? ValidateRuleInContext(object? valueToValidate, IDictionary<object, object> context, string memberName)
    {
        var validationContext = new ValidationContext(memberName, context);
        var validationResult = IsValid(valueToValidate, validationContext);

        // A null result means success. For every subclass, the error description key is this base
        // type's full name.
        return validationResult != null
                ? new ValidationError(this, new ErrorDescription(typeof(ValidationAttribute).FullName!, validationResult.ErrorMessage!), validationResult.ErrorMessage, validationResult.MemberNames)
                : null;
    }
}
