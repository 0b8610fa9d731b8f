/*
 * Describes an object-like schema made of named property schemas, an optional schema for extra
 * properties, and a flag for whether extra properties are allowed. That flag defaults to true.
 */
namespace Lordatec.Framework.DataSchema;

public class DataDictionarySchema : DataSchema, IDataDictionarySchema
{
    private IDictionary<string, IDataSchema>? _propertySchemas;

    public virtual IDictionary<string, IDataSchema> Properties
    {
        // The dictionary is created on first read, so callers never get null. Assigning null makes
        // the next read create a new empty dictionary.
        get { return _propertySchemas ??= new Dictionary<string, IDataSchema>(); }
        set { _propertySchemas = value; }
    }

    public virtual IDataSchema? AdditionalProperties { get; set; }

    public virtual bool AdditionalPropertiesAllowed { get; set; } = true;
}
