/*
 * Adapts the untyped rule-validation interface to a strongly typed abstract method. The
 * non-generic ValidateRule casts the rule to TValidationRule and passes the other arguments on
 * unchanged. RuleType reports that type so the validator can be registered for it.
 */
using System;
using System.Collections.Generic;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation.Internal
{
  public abstract class AbstractRuleValidator<TValidationRule> : IValidateRule<TValidationRule> where TValidationRule : IValidationRule
  {
    public Type RuleType => typeof(TValidationRule);
    public ValidationError ValidateRule(IValidationRule rule, object toValidate, IDictionary<object, object> context, string memberName)
    {
      // A rule of another type makes this cast throw InvalidCastException, so callers must choose
      // the validator by RuleType first.
      return ValidateRule((TValidationRule)rule, toValidate, context, memberName);
    }

    public abstract ValidationError ValidateRule(TValidationRule rule, object toValidate, IDictionary<object, object> context, string memberName);
  }
}
