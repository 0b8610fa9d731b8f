/*
 * Contract for a schema of named properties, with an optional schema for undeclared names.
 */
using System.Collections.Generic;

namespace Lordatec.Framework.DataSchema;

public interface IDataDictionarySchema : IDataSchema
{
    IDictionary<string, IDataSchema> Properties { get; }

    bool AdditionalPropertiesAllowed { get; }

    IDataSchema? AdditionalProperties { get; }
}
