/*
 * Delegate form of a rule check, taking the same parameters as IValidateRule.ValidateRule.
 */
using System.Collections.Generic;

namespace Lordatec.Framework.Common.Validation
{
    public delegate ValidationError ValidationFunc<in TValidationRule>(TValidationRule rule, object toValidate, IDictionary<object, object?> context, string memberName);
}
