/*
 * Stores validation rules per property of an instance and can be enumerated as string-keyed rule
 * pairs. Adding, reading and removing all rules identify the property by an instance plus a lambda
 * such as x => x.Name. Remove takes just the rule, and Clear empties everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation
{
    public interface IPropertyRuleCollection : IEnumerable<KeyValuePair<string, IValidationRule>>
    {
        IEnumerable<IValidationRule> Of<T>(T instance, Expression<Func<T, object>> propertyExpression);
        void Add<T>(T instance, Expression<Func<T, object>> propertyExpression, IValidationRule rule);
        void RemoveAll<T>(T instance, Expression<Func<T, object>> propertyExpression);
        void Remove(IValidationRule rule);
        void Clear();
    }
}
