/*
 * Validates data against a schema. One overload returns nothing, and the other adds errors to a
 * collection and returns a bool.
 */
using System.Collections.Generic;
using Lordatec.Framework.DataSchema;

namespace Lordatec.Framework.Common.Validation
{
    public interface IValidateData
    {
        void ValidateData(IData data, IDataSchema schema);
        bool ValidateData(IData data, IDataSchema schema, ICollection<ValidationError> errors);
    }
}
