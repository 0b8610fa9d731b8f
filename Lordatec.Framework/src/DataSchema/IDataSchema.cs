/*
 * Common read-only contract for schemas: identity, display name, required flag and validation
 * rules.
 */
using System.Collections.Generic;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.DataSchema;

public interface IDataSchema
{
    string? Id { get; }

    string? DisplayName { get; }

    bool IsRequired { get; }

    IList<IValidationRule> ValidationRules { get; }
}
