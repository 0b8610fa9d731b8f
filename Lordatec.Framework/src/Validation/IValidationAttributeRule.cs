/*
 * A validation rule that checks a value and returns a DataAnnotations ValidationResult.
 */
namespace Lordatec.Framework.Validation
{
    public interface IValidationAttributeRule : IValidationRule
    {
        System.ComponentModel.DataAnnotations.ValidationResult Validate(object value, ValidationContext context);
    }
}
