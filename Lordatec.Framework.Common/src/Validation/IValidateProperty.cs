/*
 * Validates one named property, either on an instance or against an explicit rule set with
 * context. Errors are appended to results and a bool is returned.
 */
using System.Collections.Generic;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation
{
    public interface IValidateProperty
    {
        bool ValidateProperty(object instance, string propertyName, ICollection<ValidationError> results);
        bool ValidateProperty(string propertyName, IEnumerable<IValidationRule> rules, IDictionary<object, object?> context, ICollection<ValidationError> results);
    }
}
