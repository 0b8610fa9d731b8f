/*
 * Validates rules that are ValidationAttribute instances by handing them to ValidateRuleInContext.
 * Any other IValidationAttributeRule gets an error back instead of an exception.
 */
using System.Collections.Generic;
using System.Linq;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation.Internal
{
  public class ValidationAttributeValidator : AbstractRuleValidator<IValidationAttributeRule>
  {
    public override ValidationError ValidateRule(IValidationAttributeRule rule, object toValidate, IDictionary<object, object> context, string memberName)
    {
      if (rule is not ValidationAttribute validationAttribute)
        return new ValidationError(rule, new ErrorDescription(typeof(ValidationAttributeValidator).FullName, MarkForNls.Nls["Validation rule is not a ValidationAttribute"]), memberName.AsIEnumerable());

      // The attribute receives a copy of the context, so entries it adds or removes do not reach
      // the caller's dictionary.
      context = context.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

      return validationAttribute.ValidateRuleInContext(toValidate, context, memberName);
    }
  }
}
