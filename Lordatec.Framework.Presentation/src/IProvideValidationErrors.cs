/*
 * A validatable object that can list its validation errors.
 */
using System.Collections.Generic;

namespace Lordatec.Framework.Presentation
{
    public interface IProvideValidationErrors : IValidatable
    {
        IEnumerable<ValidationError> GetValidationErrors();
    }
}
