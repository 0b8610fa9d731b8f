/*
 * Holds the validation function for one rule type and applies it to rules that arrive through the
 * untyped interface. The function is set with UsingFunc or UsingValidator. ValidateRule rejects
 * rules of any other type with an ArgumentException, and fails a state check if no function has
 * been set yet.
 */
using System;
using System.Collections.Generic;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation.Internal
{
  public class RuleValidator<TValidationRule> : IValidationRuleConfiguration<TValidationRule>, IValidateRules where TValidationRule : IValidationRule
  {
    private ValidationFunc<TValidationRule> _validationFunc;

    public void UsingFunc(ValidationFunc<TValidationRule> validationFunc)
    {
      Check.ArgumentNotNull(validationFunc, "validationFunc");
      // A later call to either method replaces the earlier function, so only the last one
      // configured is used.
      _validationFunc = validationFunc;
    }

    public void UsingValidator(IValidateRule<TValidationRule> validator)
    {
      Check.ArgumentNotNull(validator, "validator");
      _validationFunc = validator.ValidateRule;
    }

    public ValidationError ValidateRule(IValidationRule rule, object toValidate, IDictionary<object, object> context, string memberName)
    {
      // A null rule also fails this pattern and gets the same exception.
      if (rule is not TValidationRule concreteRule)
        throw new ArgumentException("Validation rule of type " + typeof(TValidationRule).FullName + " expected");

      Check.State(_validationFunc != null, "_validationFunc != null");
      return _validationFunc(concreteRule, toValidate, context, memberName);
    }

    public Type RuleType => typeof(TValidationRule);
  }
}
