/*
 * Contract pairing a CLR value type with the validation rules it brings.
 */
using System;
using System.Collections.Generic;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.DataSchema;

public interface IDataType
{
    Type ValueType { get; }

    IEnumerable<IValidationRule> ValidationRules { get; }
}
