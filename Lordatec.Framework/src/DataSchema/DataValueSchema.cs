/*
 * Schema for a single value with optional default, allowed values and formatting, plus a static
 * hook that resolves the DataType name into an IDataType. AdditionalValuesAllowed is not stored:
 * it is false while an IsOneOfAttribute rule is present, and setting it adds or removes that rule.
 * GetValueType builds on GetDataType and makes the type nullable unless the schema is required.
 */
using System;
using System.Collections.Generic;
using Lordatec.Framework.Attributes;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.DataSchema;

public class DataValueSchema : DataSchema, IDataValueSchema
{
    public virtual object? DefaultValue { get; set; }

    public virtual string? DataType { get; set; }

    public virtual IList<object> Values { get; set; } = new List<object>();

    public virtual IList<string>? ValueDisplayNames { get; set; }

    public virtual IProvideStringFormat? FormatProvider { get; set; }

    public virtual Case Case { get; set; }

    [DoNotSerialize]
    public virtual bool AdditionalValuesAllowed
    {
        get => GetValidationRule<IsOneOfAttribute>() == null;
        set
        {
            if (value)
            {
                RemoveValidationRule<IsOneOfAttribute>();
            }
            else
            {
                SetOrAddValidationRule(new IsOneOfAttribute(Values));
            }
        }
    }
}

public static class DataValueSchemaExtension
{
    public static Func<string, IDataType?>? ResolveDataType { get; set; }

    public static IDataType? GetDataType(this IDataValueSchema schema)
    {
        Check.ArgumentNotNull(schema, nameof(schema));
        // ResolveDataType must be assigned before any call, even for a schema with no DataType,
        // since this check comes first.
        Check.State(ResolveDataType != null, "ResolveDataType has not been set");

        if (string.IsNullOrEmpty(schema.DataType))
        {
            return null;
        }

        // The name gets a prefix, e.g. DataType "Int" is resolved as "DataType/Int".
        return ResolveDataType("DataType/" + schema.DataType);
    }

    public static Type? GetValueType(this IDataValueSchema schema)
    {
        var dataType = schema.GetDataType();
        if (dataType == null)
        {
            return null;
        }

        var valueType = dataType.ValueType;
        return schema.IsRequired ? valueType : valueType.EnsureNullableType();
    }
}
