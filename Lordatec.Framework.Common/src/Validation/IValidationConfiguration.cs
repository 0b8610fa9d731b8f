/*
 * Fluent entry for validation setup: pick a rule type, then attach its validator.
 */
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation
{
    public interface IValidationConfiguration
    {
        IValidationRuleConfiguration<TValidationRule> Validate<TValidationRule>()
            where TValidationRule : IValidationRule;
    }
}
