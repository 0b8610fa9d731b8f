/*
 * Represents one validation run. It holds the instance, the type and property rules, and a shared
 * context. Proceed passes the object to the validation function exactly once and stores the
 * boolean result, then freezes both rule collections. The rules can therefore be edited until the
 * function returns, while Errors stays an ordinary open list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Lordatec.Framework.Common.Collections;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation
{
  public class ValidationInvocation
  {
    private readonly Func<ValidationInvocation, bool> _validationFunc;
    private readonly FreezableCollection<IValidationRule> _typeRules;
    private readonly PropertyRuleCollection _propertyRules;
    private bool? _result;

    public ValidationInvocation(
      Func<ValidationInvocation, bool> validationFunc,
      object instance, 
      IEnumerable<IValidationRule> typeRules, 
      IEnumerable<KeyValuePair<string, IValidationRule>> propertyRules, 
      IDictionary<object, object> context)
    {
      Check.ArgumentNotNull(validationFunc, "validationFunc");
      Check.ArgumentNotNull(instance, "instance");
      Check.ArgumentNotNull(typeRules, "typeRules");
      Check.ArgumentNotNull(propertyRules, "propertyRules");
      Check.ArgumentNotNull(context, "context");

      _validationFunc = validationFunc;
      Instance = instance;
      _typeRules = new FreezableCollection<IValidationRule>(typeRules);
      _propertyRules = new PropertyRuleCollection(propertyRules);
      Context = context;
    }

    public bool Proceed()
    {
      // A second call fails this check once _result is set, even if the first run returned false.
      Check.State(!_result.HasValue, "ValidationInvocation can be executed once only");
      // If the function throws, _result stays null and the collections stay unfrozen, so Proceed
      // can be called again.
      _result = _validationFunc(this);

      _typeRules.Freeze();
      _propertyRules.Freeze();

      return _result.Value;
    }

    public object Instance { get; }

    public ICollection<IValidationRule> TypeRules => _typeRules;

    public IPropertyRuleCollection PropertyRules => _propertyRules;

    public ICollection<ValidationError> Errors => _errors;

    public IDictionary<object, object> Context { get; }

    /// <summary>
    /// Reports true until Proceed has completed.
    /// </summary>
    public bool Result => _result ?? true;

    private readonly List<ValidationError> _errors = new List<ValidationError>();

    public sealed class PropertyRuleCollection : FreezableCollection<KeyValuePair<string, IValidationRule>>, 
      IPropertyRuleCollection
    {
      public PropertyRuleCollection(IEnumerable<KeyValuePair<string, IValidationRule>> rules)
        : base(rules)
      {
      }

      /// <summary>
      /// Matches on the exact property-path string taken from the expression. The instance argument
      /// is never read in the body.
      /// </summary>
      public IEnumerable<IValidationRule> Of<T>(T instance, Expression<Func<T, object>> propertyExpression)
      {
        var propertyName = propertyExpression.GetPropertyPath();
        return this.Where(kvp => kvp.Key == propertyName).Select(kvp => kvp.Value);
      }

      public void Add<T>(T validatable, Expression<Func<T, object>> propertyExpression, IValidationRule rule)
      {
        Check.ArgumentNotNull(rule, "rule");

        var memberName = propertyExpression.GetPropertyPath();
        Add(new KeyValuePair<string, IValidationRule>(memberName, rule));
      }

      public void RemoveAll<T>(T instance, Expression<Func<T, object>> propertyExpression)
      {
        var propertyName = propertyExpression.GetPropertyPath();
        // The matches are copied to a list first, so the removals do not happen while this
        // collection is being enumerated.
        var rulesToRemove = this.Where(kvp => kvp.Key == propertyName).ToList();

        foreach (var validationRule in rulesToRemove)
          Remove(validationRule);
      }

      public void Remove(IValidationRule rule)
      {
        // Compares rules by reference and removes only the first pair that holds the rule. When
        // nothing matches, FirstOrDefault returns a default pair whose Value is null, so nothing
        // is removed.
        var kvpToRemove = this.FirstOrDefault(kvp => kvp.Value == rule);

        if (kvpToRemove.Value != null)
          Remove(kvpToRemove);
      }
    }
  }
}
