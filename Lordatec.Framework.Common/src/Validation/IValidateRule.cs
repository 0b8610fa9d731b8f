/*
 * Typed rule validator: adds a ValidateRule overload for one rule type on top of the untyped
 * IValidateRules contract, and is contravariant in that type.
 */
using System.Collections.Generic;

namespace Lordatec.Framework.Common.Validation
{
    public interface IValidateRule<in TValidationRule> : IValidateRules where TValidationRule : Lordatec.Framework.Validation.IValidationRule
    {
        ValidationError ValidateRule(TValidationRule rule, object toValidate, IDictionary<object, object?> context, string memberName);
    }
}
