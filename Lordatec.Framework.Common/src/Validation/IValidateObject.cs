/*
 * Validates an object and adds errors to the collection. The longer overload also names the type
 * to validate as and passes a context dictionary.
 */
using System;
using System.Collections.Generic;

namespace Lordatec.Framework.Common.Validation
{
    public interface IValidateObject
    {
        bool ValidateObject(object instance, ICollection<ValidationError> errors);
        bool ValidateObject(object instance, Type type, IDictionary<object, object?> context, ICollection<ValidationError> errors);
    }
}
