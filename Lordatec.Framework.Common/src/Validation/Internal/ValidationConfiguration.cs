/*
 * Maps validation-rule types to the validators that handle them. Registrations come from
 * configuration providers calling Validate<T> and from injected IValidateRules instances, and both
 * are applied once, on the first GetValidator call. A lookup considers every registered type that
 * is assignable from the requested rule type and picks the one that FindHierarchyDepth gives the
 * lowest count. Access to the registrations is serialised by locking on the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Validation.Internal
{
  public class ValidationConfiguration : IValidationConfiguration
  {
    private readonly IEnumerable<IConfigureValidation> _configurationProviders;
    private readonly IEnumerable<IValidateRules> _validators;
    /// <summary>
    /// Keys are ordered by CompareTypesByInheritanceHierarchy. Adding a key that this comparer
    /// treats as equal to an existing one makes SortedList.Add throw.
    /// </summary>
    private readonly SortedList<Type, IValidateRules> _ruleValidators = new SortedList<Type, IValidateRules>(new CompareTypesByInheritanceHierarchy());
    private volatile bool _isConfigured;

    public ValidationConfiguration(
      IEnumerable<IConfigureValidation> configurationProviders = null,
      IEnumerable<IValidateRules> validators = null)
    {
      _configurationProviders = configurationProviders;
      _validators = validators;
    }

    public IValidationRuleConfiguration<TValidationRule> Validate<TValidationRule>() where TValidationRule : IValidationRule
    {
      var ruleValidator = new RuleValidator<TValidationRule>();

      lock (_ruleValidators)
      {
        // Registering the same rule type twice is treated as a state error instead of quietly
        // replacing the first validator.
        Check.State(!_ruleValidators.ContainsKey(typeof(TValidationRule)), "A rule validator has already been registered for rule type {0}", typeof(TValidationRule).FullName);
        _ruleValidators.Add(typeof(TValidationRule), ruleValidator);
      }

      return ruleValidator;
    }

    public IValidateRules GetValidator(Type ruleType)
    {
      // Configuration runs lazily on first lookup, once, under the lock so that concurrent
      // first calls do not both run Configure.
      if (!_isConfigured)
        lock (_ruleValidators)
          if (!_isConfigured)
            Configure();

      return GetValidatorIntern(ruleType);
    }

    private IValidateRules GetValidatorIntern(Type ruleType)
    {
      Check.ArgumentNotNull(ruleType, "ruleType");

      lock (_ruleValidators)
      {
        var inheritanceDepthAndValidator = _ruleValidators.
          Where(pair => pair.Key.IsAssignableFrom(ruleType)).
          Select(validator => FindHierarchyDepth(validator, ruleType)).
          OrderBy(tuple => tuple.Item1).
          FirstOrDefault();

        // FirstOrDefault on a reference tuple gives null when no key matches, so this one check
        // covers both no match and a null validator.
        if (inheritanceDepthAndValidator?.Item2.Value == null)
          throw new ArgumentException($"No validator found for the given rule {ruleType.Name}");

        return inheritanceDepthAndValidator.Item2.Value;
      }
    }

    private static Tuple<double, KeyValuePair<Type, IValidateRules>> FindHierarchyDepth(
      KeyValuePair<Type, IValidateRules> validator, 
      Type baseType)
    {
      int level = 0;

      // Counts how many types, starting at the rule type and walking up its base types, are still
      // assignable to the key. Example: for a rule class C : B : A, key B matches C and B but not
      // A, giving 2, while key C gives 1, so the key for C wins.
      while (baseType != null && validator.Key.IsAssignableFrom(baseType))
      {
        level++;
        baseType = baseType.BaseType;
      }

      return new Tuple<double, KeyValuePair<Type, IValidateRules>>(level, validator);
    }

    private void Configure()
    {
      // This runs while GetValidator already holds the lock. The nested locks in Validate and
      // below still succeed because Monitor locks are reentrant on the same thread.
      if (_configurationProviders != null)
        foreach (var provider in _configurationProviders)
          provider.Configure(this);

      if (_validators != null)
        foreach (var validator in _validators)
          lock (_ruleValidators)
            _ruleValidators.Add(validator.RuleType, validator);

      // Set last, so other threads skip configuration only after all registrations have been
      // added.
      _isConfigured = true;
    }
  }
}
