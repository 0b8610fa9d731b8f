/*
 * Picks the schema for a list item by its position, trying the positional Items first.
 */
namespace Lordatec.Framework.DataSchema;

public static class DataListSchemaExtension
{
    public static IDataSchema? GetSchemaForItem(this IDataListSchema schema, int index)
    {
        Check.ArgumentNotNull(schema, nameof(schema));
        Check.ArgumentRange(index >= 0, nameof(index));

        if (schema.Items != null && index < schema.Items.Count)
        {
            return schema.Items[index];
        }

        // Example: with two Items, index 2 (or any index when Items is null) gets AdditionalItems,
        // or null if additional items are disallowed.
        return !schema.AdditionalItemsAllowed ? null : schema.AdditionalItems;
    }
}
