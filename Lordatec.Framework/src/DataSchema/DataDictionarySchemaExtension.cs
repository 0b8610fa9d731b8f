/*
 * Looks up the schema that governs a named property of a dictionary schema.
 */
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.DataSchema;

public static class DataDictionarySchemaExtension
{
    public static IDataSchema? GetSchemaForProperty(this IDataDictionarySchema schema, string propertyName)
    {
        Check.ArgumentNotNull(schema, nameof(schema));
        Check.ArgumentNotNull(propertyName, nameof(propertyName));

        if (schema.Properties.TryGetValue(propertyName, out var foundSchema))
        {
            return foundSchema;
        }

        // A name not in Properties yields null when extra properties are disallowed, otherwise the
        // shared AdditionalProperties schema, which may itself be null.
        return !schema.AdditionalPropertiesAllowed ? null : schema.AdditionalProperties;
    }
}
