/*
 * Base schema whose required flag and other constraints all live in one list of validation rules.
 * IsRequired is not stored: it reads true while an IsRequiredAttribute is in the list, and setting
 * it adds or removes that rule. Rules are looked up by exact runtime type but removed by type
 * compatibility.
 */
using System.Collections.Generic;
using System.Linq;
using Lordatec.Framework.Attributes;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.DataSchema;

public class DataSchema : IDataSchema
{
    public virtual string? Id { get; set; }

    public virtual string? DisplayName { get; set; }

    [DoNotSerialize]
    public virtual bool IsRequired
    {
        get => GetValidationRule<IsRequiredAttribute>() != null;
        set
        {
            // Returning early on an unchanged value keeps an existing IsRequiredAttribute instead
            // of swapping in a new instance.
            if (value == IsRequired)
            {
                return;
            }

            if (value)
            {
                SetOrAddValidationRule(new IsRequiredAttribute());
            }
            else
            {
                RemoveValidationRule<IsRequiredAttribute>();
            }
        }
    }

    public IList<IValidationRule> ValidationRules
    {
        get => _validationRules;
        set
        {
            // The list instance never changes; the setter replaces its contents with the items of
            // value.
            _validationRules.Clear();
            _validationRules.AddRange(value);
        }
    }

    public TValidationRule? GetValidationRule<TValidationRule>() where TValidationRule : IValidationRule
    {
        // Exact type match: a subclass instance of TValidationRule is not returned here, though
        // RemoveValidationRule would delete it.
        return (TValidationRule?)_validationRules.FirstOrDefault(rule => rule.GetType() == typeof(TValidationRule));
    }

    public void SetOrAddValidationRule<TValidationRule>(TValidationRule rule) where TValidationRule : class, IValidationAttributeRule
    {
        Check.ArgumentNotNull(rule, nameof(rule));

        // Removing first makes the new rule replace existing rules of this type instead of sitting
        // beside them.
        RemoveValidationRule<TValidationRule>();
        AddValidationRule(rule);
    }

    public void AddValidationRule(IValidationRule rule)
    {
        Check.ArgumentNotNull(rule, nameof(rule));

        _validationRules.Add(rule);
    }

    public void RemoveValidationRule<TValidationRule>() where TValidationRule : IValidationRule
    {
        // Deletes every rule assignable to TValidationRule, subclasses included.
        _validationRules.RemoveAll(rule => rule is TValidationRule);
    }

    private readonly List<IValidationRule> _validationRules = [];
}
