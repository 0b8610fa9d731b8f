/*
 * Untyped rule validator that reports its handled rule type and checks a value for a named member.
 */
using System;
using System.Collections.Generic;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation
{
    public interface IValidateRules
    {
        Type RuleType { get; }
        ValidationError ValidateRule(IValidationRule rule, object toValidate, IDictionary<object, object?> context, string memberName);
    }
}
