/*
 * Attaches the check for one rule type, either as a delegate or as a validator object.
 */
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation
{
    public interface IValidationRuleConfiguration<out TValidationRule> where TValidationRule : IValidationRule
    {
        void UsingFunc(ValidationFunc<TValidationRule> validationFunc);
        void UsingValidator(IValidateRule<TValidationRule> validator);
    }
}
