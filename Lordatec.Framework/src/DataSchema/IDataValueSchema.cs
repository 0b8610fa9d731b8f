/*
 * Contract for a single-value schema: type name, default, allowed values with display names,
 * formatting and letter case.
 */
using System.Collections.Generic;

namespace Lordatec.Framework.DataSchema;

public interface IDataValueSchema : IDataSchema
{
    string? DataType { get; }

    object? DefaultValue { get; }

    IList<object> Values { get; }

    IList<string>? ValueDisplayNames { get; }

    bool AdditionalValuesAllowed { get; }

    IProvideStringFormat? FormatProvider { get; }

    Case Case { get; }
}
