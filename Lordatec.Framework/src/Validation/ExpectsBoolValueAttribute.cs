/*
 * Validation attribute that ignores the validated value. It reads a bool from
 * ValidationContext.Items under BoolPropertyName and succeeds only if that bool equals the
 * expected value.
 */
using System.ComponentModel.DataAnnotations;
using Lordatec.Framework;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Validation
{
    public abstract class ExpectsBoolValueAttribute : ValidationAttribute
    {
        private readonly bool _expectedValue;

        protected ExpectsBoolValueAttribute(string boolPropertyName, bool expectedValue)
        {
            Check.ArgumentNotNullOrEmpty(boolPropertyName, "boolPropertyName");
            BoolPropertyName = boolPropertyName;
            _expectedValue = expectedValue;
        }

        public string BoolPropertyName { get; }

        protected override System.ComponentModel.DataAnnotations.ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            // A missing key and a value that is not a bool both give the same "Could not find
            // member" result.
            if (!validationContext.Items.ContainsKey(BoolPropertyName))
                return new System.ComponentModel.DataAnnotations.ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Could not find member"]));

            object memberValue = validationContext.Items[BoolPropertyName];
            bool boolValue;

            if (memberValue is bool)
                boolValue = (bool)memberValue;
            else
                return new System.ComponentModel.DataAnnotations.ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Could not find member"]));

            // On a mismatch, the configured ErrorMessage is translated and attached to the member
            // being validated.
            return boolValue == _expectedValue ? System.ComponentModel.DataAnnotations.ValidationResult.Success : new System.ComponentModel.DataAnnotations.ValidationResult(validationContext.TranslateValidationMessage(ErrorMessage), validationContext.MemberName.AsIEnumerable());
        }
    }
}
