/*
 * Describes a list schema. Its minimum count, maximum count and uniqueness are not stored in
 * fields. They live as validation rules on the base schema, and the three non-serialized
 * properties read, add and remove those rules.
 */
namespace Lordatec.Framework.DataSchema;

using Attributes;
using Validation;

public class DataListSchema : DataSchema, IDataListSchema
{
    public virtual IList<IDataSchema>? Items { get; set; }
    public virtual IDataSchema? AdditionalItems { get; set; }

    [DoNotSerialize]
    public virtual int? MinItemCount
    {
        get { return GetValidationRule<MinCountAttribute>()?.MinCount; }
        set
        {
            // Null clears the constraint by removing the rule instead of storing an empty bound.
            // MaxItemCount below follows the same pattern.
            if (value == null)
            {
                RemoveValidationRule<MinCountAttribute>();
                return;
            }

            SetOrAddValidationRule(new MinCountAttribute(value.Value));
        }
    }

    [DoNotSerialize]
    public virtual int? MaxItemCount
    {
        get { return GetValidationRule<MaxCountAttribute>()?.MaxCount; }
        set
        {
            if (value == null)
            {
                RemoveValidationRule<MaxCountAttribute>();
                return;
            }

            SetOrAddValidationRule(new MaxCountAttribute(value.Value));
        }
    }

    [DoNotSerialize]
    public virtual bool UniqueItems
    {
        get { return GetValidationRule<IsUniqueAttribute>() != null; }
        set
        {
            // Returns early when nothing changes, so setting true twice calls AddValidationRule
            // only once.
            if (value == UniqueItems)
                return;

            if (value)
                AddValidationRule(new IsUniqueAttribute());
            else
                RemoveValidationRule<IsUniqueAttribute>();
        }
    }

    /// <summary>
    /// Defaults to true, so lists accept extra items unless this is turned off.
    /// </summary>
    public virtual bool AdditionalItemsAllowed { get; set; } = true;
}
