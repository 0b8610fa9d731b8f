/*
 * Validates objects by reading IValidationRule attributes from their type and public properties,
 * and validates IData trees against an IDataSchema. For objects, it builds a context of property
 * values keyed by name plus "this", regroups the rules per property, and runs an invocation either
 * directly or through the object's own interceptor. For data, the kind of schema picks a handler;
 * the handler checks the node's shape, recurses into children with extended paths, then runs the
 * node's own rules. Each rule goes to a validator that the configuration registers for the rule's
 * type. In throwing mode the first error is thrown; otherwise errors are collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lordatec.Framework.Common.Data;
using Lordatec.Framework.DataSchema;
using Lordatec.Framework.Validation;
using IValidate = Lordatec.Framework.Common.Validation.IValidate;

namespace Lordatec.Framework.Common.Validation.Internal;


public class Validator : IValidate
{
  /// <summary>
  /// Source of the per-rule-type components that evaluate rules; ValidateRule looks them up by the
  /// rule's runtime type.
  /// </summary>
  private readonly ValidationConfiguration _configuration;

  public Validator(ValidationConfiguration configuration)
  {
    _configuration = configuration;
  }

  /// <summary>
  ///   Validates the specified object by validating all properties of it that have <see cref="IValidationRule" />
  ///   attributes applied.
  /// </summary>
  /// <param name="instance">The object that shall be validated.</param>
  /// <param name="errors">
  ///   A mandatory collection that will receive <see cref="ValidationError" />s if the object isn't valid.
  /// </param>
  /// <returns> <c>true</c> if the object is valid, <c>false</c> otherwise.</returns>
  public bool ValidateObject(object instance, ICollection<ValidationError> errors)
  {
    Check.ArgumentNotNull(instance, nameof(instance));

    var type    = instance.GetType();
    // The context holds the value of every readable public property not marked DoNotValidate,
    // keyed by name, plus the instance under "this".
    var context = GetContextFromObject(instance);

    return ValidateObject(instance, type, context, errors);
  }

  /// <summary>
  ///   Validates the specified object against its type with the specified context.
  /// </summary>
  /// <param name="instance">The object that shall be validated.</param>
  /// <param name="type">The type used for validation.</param>
  /// <param name="context">The context.</param>
  /// <param name="errors">
  /// A collection that will receive the <see cref="ValidationError" />s if the object isn't valid.
  /// </param>
  /// <returns><c>true</c> if the object is valid, <c>false</c> otherwise.</returns>
  public bool ValidateObject(object instance, Type type, IDictionary<object, object> context, ICollection<ValidationError> errors)
  {
    Check.ArgumentNotNull(instance, nameof(instance));
    Check.ArgumentNotNull(type, nameof(type));
    // The type may be a base type or interface of the instance, in which case only that type's
    // rules and properties are checked.
    Check.Argument(type.IsInstanceOfType(instance), "instance must have the specified type.");
    Check.ArgumentNotNull(context, nameof(context));

    // A caller-supplied context without "this" gets the instance added, so type-level rules, which
    // look up "this", find a value. An existing "this" entry is kept.
    if (!context.ContainsKey("this")) { context["this"] = instance; }

    var typeRules = GetValidationRules(type).ToList();

    // Flattens the rules into one (property name, rule) pair per attribute. For example, a
    // property with two rule attributes yields two pairs that share its name, and
    // TryValidateObjectIntern regroups them by that name.
    var propertyRules = GetPropertiesToValidate(type)
                       .Select(pi => new KeyValuePair<string, IEnumerable<IValidationRule>>(pi.Name, GetValidationRules(pi)))
                       .SelectMany(kvp => kvp.Value.Select(r => new KeyValuePair<string, IValidationRule>(kvp.Key, r)));

    var invocation = new ValidationInvocation(TryValidateObjectIntern, instance, typeRules, propertyRules, context);

    // An instance that implements IInterceptValidation receives the invocation through Intercept
    // instead of it being proceeded here.
    if (instance is IInterceptValidation interceptor)
    {
      interceptor.Intercept(invocation);
    }
    else
    {
      invocation.Proceed();
    }


    // The caller's collection is cleared before errors are copied in, so earlier contents are
    // lost. If it is null, only the returned result reports failure.
    if (errors != null)
    {
      errors.Clear();
      invocation.Errors.ForEach(errors.Add);
    }

    return invocation.Result;
  }

  /// <summary>
  /// This overload validates in throwing mode: the first shape mismatch or failed rule is thrown as
  /// a ValidationError, so returning normally means the data passed.
  /// </summary>
  public void ValidateData(IData data, IDataSchema schema)
  {
    Check.ArgumentNotNull(data, nameof(data));
    Check.ArgumentNotNull(schema, nameof(schema));

    TryValidateDataIntern(data, schema, new DataPath(), [], true);
  }

  public bool ValidateData(IData data, IDataSchema schema, ICollection<ValidationError> errors)
  {
    Check.ArgumentNotNull(data, nameof(data));
    Check.ArgumentNotNull(schema, nameof(schema));

    // A null collection is replaced by a local list so that failures can still be counted; the
    // caller then learns only from the return value.
    if (errors == null)
      errors = new List<ValidationError>();
    else
      errors.Clear();

    // The count is taken after clearing, so the result is true only when no error was added during
    // this run.
    var count = errors.Count;
    TryValidateDataIntern(data, schema, new DataPath(), errors, false);
    return errors.Count == count;
  }

  private void TryValidateDataIntern(IData data, IDataSchema schema, DataPath path, ICollection<ValidationError> errors, bool throwException)
  {
    // The first matching case wins, checked in this order: value, dictionary, list. A schema of
    // none of these kinds only has its own rules run against the raw data object.
    switch (schema)
    {
      case IDataValueSchema dataValueSchema:
        TryValidateDataValue(data, dataValueSchema, path, errors, throwException);
        break;
      case IDataDictionarySchema dataDictionarySchema:
        TryValidateDataDictionary(data, dataDictionarySchema, path, errors, throwException);
        break;
      case IDataListSchema dataListSchema:
        TryValidateDataList(data, dataListSchema, path, errors, throwException);
        break;
      default:
        TryValidateAnyDataIntern(data, schema, path, errors, throwException);
        break;
    }
  }

  private void TryValidateAnyDataIntern(IData data, IDataSchema schema, DataPath path, ICollection<ValidationError> errors, bool throwException)
  {
    var pathString = path.PathString;

    // Each node's rules see a context with a single entry, the node's value keyed by its path
    // string, so they cannot look at siblings or parents. Null rules count as valid.
    TryValidatePropertyIntern(pathString,
                              schema.ValidationRules!,
                              new Dictionary<object, object?> { { pathString, data.AsObject() } },
                              errors,
                              throwException);
  }

  private void TryValidateDataList(IData data, IDataListSchema schema, DataPath path, ICollection<ValidationError> errors, bool throwException)
  {
    var pathString = path.PathString;

    // A node that is not a list is reported, and its items and list rules are skipped.
    if (data is not IDataList dataList)
    {
      ThrowOrAdd(new ValidationError(new ErrorDescription(MkNlsContext(null),
                                                          MarkForNls.Nls["Validation failed for IData element at path {0}: expected IDataList but found type {1}"],
                                                          [pathString, data.GetType().FullName]),
                                     new[] { pathString }),
                 throwException,
                 errors);

      return;
    }

    // Item schemas are positional: schema i validates element i.
    var itemSchemas = schema.Items?.ToList() ?? [];

    for (var i = 0; i < itemSchemas.Count; i++)
    {
      var itemSchema = itemSchemas[i];

      // The loop stops at the first index the list lacks, so at most one missing element is
      // reported. For example, with three item schemas and a one-element list, index 1 is reported
      // if it is required, and index 2 is never examined.
      if (i >= dataList.Count)
      {
        if (itemSchema.IsRequired)
        {
          ThrowOrAdd(new ValidationError(new ErrorDescription(
                                           MkNlsContext(null),
                                           MarkForNls.Nls["Validation failed for element at path {0}: element at index {1} is required but not present in IDataList"],
                                           [pathString, i]),
                                         new[] { pathString }),
                     throwException,
                     errors);

          break;
        }

        break;
      }

      // The child path has the index appended, so nested errors name their position.
      TryValidateDataIntern(dataList[i], itemSchema, path.GetPathForChild(i), errors, throwException);
    }

    // Surplus elements fail only when a non-empty Items list exists; an empty Items list never
    // limits length. For example, two item schemas, AdditionalItemsAllowed false and four elements
    // give one error reporting 4 against 2.
    if (schema.Items is not null
     && schema.Items.Any()
     && !schema.AdditionalItemsAllowed
     && dataList.Count > schema.Items.Count)
    {
      ThrowOrAdd(new ValidationError(new ErrorDescription(
                                       MkNlsContext(null),
                                       MarkForNls.Nls["Validation failed for IData element at path {0}: IDataList contains {1} items but schema only allows {2} items"],
                                       [pathString, dataList.Count, schema.Items.Count]),
                                     new[] { pathString }),
                 throwException,
                 errors);
    }

    if (schema.AdditionalItems is not null)
    {
      // Elements past the positional schemas are checked against AdditionalItems; without Items,
      // every element is checked. This also runs after the count error above. With two item
      // schemas and four elements, indices 2 and 3 are validated.
      var start = (schema.Items?.Count) ?? 0;

      for (var i = start; i < dataList.Count; i++)
      {
        TryValidateDataIntern(dataList[i], schema.AdditionalItems, path.GetPathForChild(i), errors, throwException);
      }
    }


    if (schema.UniqueItems) { throw new NotImplementedException($"{nameof(IDataListSchema)}.{nameof(IDataListSchema.UniqueItems)} not implemented"); }

    // List-level rules run last, after all elements, and receive the whole list as their value.
    TryValidatePropertyIntern(pathString,
                              schema.ValidationRules!,
                              new Dictionary<object, object?> { { pathString, dataList.AsObject() } },
                              errors,
                              throwException);
  }

  private void TryValidateDataDictionary(IData data, IDataDictionarySchema schema, DataPath path, ICollection<ValidationError> errors, bool throwException)
  {
    var pathString = path.PathString;

    if (data is not IDataDictionary dataDictionary)
    {
      // A node that is not a dictionary is reported, and its properties and rules are skipped.
      ThrowOrAdd(new ValidationError(new ErrorDescription(
                                       MkNlsContext(null),
                                       MarkForNls.Nls["Validation failed for IData element at path {0}: expected IDataDictionary but found type {1}"],
                                       [pathString, data.GetType().FullName]),
                                     new[] { pathString }),
                 throwException,
                 errors);

      return;
    }

    foreach (var (property, propertySchema) in schema.Properties)
    {
      // A missing key and a null value are treated alike. A required property that holds null is
      // reported, and an optional one is skipped without being checked against its schema.
      if (!dataDictionary.TryGetValue(property, out var dataFromDictionary) || dataFromDictionary == null)
      {
        if (propertySchema.IsRequired)
        {
          ThrowOrAdd(new ValidationError(new ErrorDescription(MkNlsContext(null),
                                                              MarkForNls.Nls["Validation failed for IData element at path {0}: property {1} is required but missing"],
                                                              [pathString, property]),
                                         new[] { pathString }),
                     throwException,
                     errors);
        }

        continue;
      }

      TryValidateDataIntern(dataFromDictionary, propertySchema, path.GetPathForChild(property), errors, throwException);
    }

    // All unknown keys together produce a single error, not one per key.
    if (!schema.AdditionalPropertiesAllowed && dataDictionary.Keys.Any(property => !schema.Properties.ContainsKey(property)))
    {
      ThrowOrAdd(new ValidationError(new ErrorDescription(MkNlsContext(null),
                                                          MarkForNls.Nls["Validation failed for IData element at path {0}: IDataDictionary contains properties for which no schema has been specified"],
                                                          [pathString]),
                                     new[] { pathString }),
                 throwException,
                 errors);
    }

    if (schema.AdditionalProperties is not null)
    {
      // Keys outside Properties that have non-null values are checked against
      // AdditionalProperties; extras holding null are skipped. This runs whether or not additional
      // properties are allowed.
      foreach (var additionalProperty in dataDictionary.Keys.Where(k => !schema.Properties.ContainsKey(k) && dataDictionary[k] != null))
      {
        TryValidateDataIntern(dataDictionary[additionalProperty],
                              schema.AdditionalProperties,
                              path.GetPathForChild(additionalProperty),
                              errors,
                              throwException);
      }
    }

    // Dictionary-level rules run after all properties and receive the whole dictionary as their
    // value.
    TryValidatePropertyIntern(pathString,
                              schema.ValidationRules!,
                              new Dictionary<object, object?> { { pathString, dataDictionary.AsObject() } },
                              errors,
                              throwException);
  }

  private void TryValidateDataValue(IData data, IDataValueSchema schema, DataPath path, ICollection<ValidationError> errors, bool throwException)
  {
    var pathString = path.PathString;

    if (data is not IDataValue value)
    {
      // A node that is not a value is reported, and no rules run for it.
      ThrowOrAdd(new ValidationError(new ErrorDescription(
                                       MkNlsContext(null),
                                       MarkForNls.Nls["Validation failed for IData element at path {0}: expected IDataValue but found type {1}"],
                                       [pathString, data.GetType().FullName]),
                                     new[] { pathString }),
                 throwException,
                 errors);

      return;
    }


    var rules = schema.ValidationRules;
    // A value schema without rules returns here, so the data type's rules are skipped too, even if
    // the data type defines some.
    if (rules == null) { return; }

    var dataType = schema.GetDataType();

    // The data type's rules are appended after the schema's own, so they run second.
    if (dataType is not null) { rules = rules.Concat(dataType.ValidationRules).ToList(); }

    // Rules receive the unwrapped Value, not the IData node.
    TryValidatePropertyIntern(pathString,
                              rules,
                              new Dictionary<object, object?> { { pathString, value.Value } },
                              errors,
                              throwException);
  }

  private static void ThrowOrAdd(ValidationError error, bool throwException, ICollection<ValidationError> errors)
  {
    // ValidationError is thrown directly. In collecting mode a null collection silently drops the
    // error, leaving only a false return where one exists.
    if (throwException) { throw error; }
    errors?.Add(error);
  }

  /// <summary>
  ///   Validates the property of the specified object with the specified name by validating all associated
  ///   <see cref="IValidationRule" />.
  /// </summary>
  /// <param name="instance">The object containing the property that shall be validated.</param>
  /// <param name="propertyName">Name of the property that shall be validated.</param>
  /// <param name="results">
  ///   A mandatory collection that will receive <see cref="ValidationError" />s if the property isn't valid.
  /// </param>
  /// <returns> <c>true</c> if the property is valid, <c>false</c> otherwise.</returns>
  public bool ValidateProperty(object instance, string propertyName, ICollection<ValidationError> results)
  {
    Check.ArgumentNotNull(instance, nameof(instance));
    Check.ArgumentNotNullOrEmpty(propertyName, nameof(propertyName));

    // An unknown or non-public property name fails the argument check before anything is cleared.
    var pi = GetPropertyInfo(instance, propertyName);

    if (results != null) { results.Clear(); }


    // The context contains all readable properties, so the rules for this property can reference
    // other properties by name. If this property is marked DoNotValidate, it is absent from the
    // context and its rules receive null.
    return TryValidatePropertyIntern(propertyName, GetValidationRules(pi), GetContextFromObject(instance), results, false);
  }

  public bool ValidateProperty(string propertyName,
                               IEnumerable<IValidationRule> rules,
                               IDictionary<object, object?> context,
                               ICollection<ValidationError> results)
  {
    Check.ArgumentNotNullOrEmpty(propertyName, nameof(propertyName));
    Check.ArgumentNotNull(rules, nameof(rules));
    Check.ArgumentNotNull(context, nameof(context));

    if (results != null)
      results.Clear();

    // Rule validators get a copy of the context, so the caller's dictionary is not exposed to
    // changes they make.
    return TryValidatePropertyIntern(propertyName,
                                     rules,
                                     context.ToDictionary(p => p.Key, p => p.Value),
                                     results,
                                     false);
  }

  private ValidationError ValidateRule(IValidationRule rule, object toValidate, IDictionary<object, object?> context, string memberName)
  {
    var type      = rule.GetType();
    var validator = _configuration.GetValidator(type);

    // A missing registration fails this state check outside the try block, so it propagates
    // instead of becoming a ValidationError.
    Check.State(validator != null, "No component has been registered for IValidateRule<{0}>", type.FullName);

    try
    {
      // A null return means the rule passed. An exception thrown by the validator becomes a
      // ValidationError that carries its message and names memberName.
      return validator.ValidateRule(rule, toValidate, context, memberName);
    }
    catch (Exception e)
    {
      return new ValidationError(new ErrorDescription(MkNlsContext(toValidate),
                                                      MarkForNls.Nls["ValidateRule() raised exception: {0}"],
                                                      [e.Message]),
                                 new[] { memberName });
    }
  }

  private static string MkNlsContext(object? toValidate)
  {
    // Shape errors pass null, so their context is the Validator's own type name; otherwise it is
    // the type of the value being validated.
    if (toValidate == null) { return typeof(Validator).FullName!; }

    return toValidate.GetType().FullName!;
  }

  private bool TryValidateObjectIntern(ValidationInvocation invocation)
  {
    // Type rules run first, against the "this" entry. When there are none, ok stays true without a
    // call.
    var ok = !invocation.TypeRules.Any() || TryValidatePropertyIntern("this", invocation.TypeRules, invocation.Context, invocation.Errors, false);

    var propertiesOk = true;

    foreach (var group in invocation.PropertyRules.GroupBy(kvp => kvp.Key, kvp => kvp.Value))
    {
      var propertyOk = TryValidatePropertyIntern(group.Key, group, invocation.Context, invocation.Errors, false);
      // Using &= rather than && means every property group runs even after a failure, and this
      // path never throws, so all errors are collected.
      propertiesOk &= propertyOk;
    }

    return propertiesOk && ok;
  }

  private bool TryValidatePropertyIntern(string                              propertyName,
                                         IEnumerable<IValidationRule>        rules,
                                         IDictionary<object, object?>        context,
                                         ICollection<ValidationError>        errors,
                                         bool                                throwException)
  {
    // A schema node whose ValidationRules is null reaches this point and counts as valid.
    if (rules == null) { return true; }

    // A name missing from the context leaves the value null, so the rules validate null rather
    // than failing the lookup.
    context.TryGetValue(propertyName, out var propertyValue);

    var isValid = true;

    foreach (var rule in rules)
    {
      // Every rule runs even after one fails, unless in throwing mode, where the first error ends
      // validation.
      var error = ValidateRule(rule, propertyValue, context, propertyName);

      if (error != null)
      {
        isValid = false;
        ThrowOrAdd(error, throwException, errors);
      }
    }

    return isValid;
  }

  private static PropertyInfo GetPropertyInfo(object instance, string propertyName)
  {
    // Matching is case-sensitive because IgnoreCase is not among the binding flags.
    var pi = instance.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);

    Check.Argument(pi != null, "No public instance property named {0} found", propertyName);

    return pi!;
  }

  private static IEnumerable<PropertyInfo> GetPropertiesToValidate(Type type)
  {
    // Interfaces take a separate path because Type.GetProperties on an interface returns only its
    // own declared members, not those of interfaces it extends.
    var pis = type.IsInterface
                ? type.GetInterfaceProperties()
                : type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

    // Only readable properties with a getter and at least one rule attribute, inherited ones
    // included, are validated.
    return pis.Where(pi => pi.CanRead && pi.GetGetMethod() is not null && pi.GetCustomAttributesOfType<IValidationRule>(true).Any());
  }

  private static Dictionary<object, object?> GetContextFromObject(object instance)
  {
    // Every readable public property is read eagerly, even one without rules, so a getter that
    // throws aborts validation. Properties marked DoNotValidate are neither read nor offered to
    // rules.
    var context = instance.GetType()
                          .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                          .Where(pi => pi.CanRead &&
                                       pi.GetGetMethod() is not null &&
                                       !pi.IsCustomAttributeDefined<DoNotValidateAttribute>(true))
                          .ToDictionary(pi => (object?) pi.Name, pi => (object?) pi.GetGetMethod()!.Invoke(instance, null));

    // The "this" entry lets type-level rules and cross-property rules reach the whole object.
    context.Add("this", instance);
    return context;
  }

  private static IEnumerable<IValidationRule> GetValidationRules(PropertyInfo propertyInfo)
  {
    return propertyInfo.GetCustomAttributesOfType<IValidationRule>(true);
  }

  private static IEnumerable<IValidationRule> GetValidationRules(Type type)
  {
    // Type-level rules include attributes inherited from base types, because the inherit flag is
    // true.
    return type.GetCustomAttributes(true).Where(attr => attr is IValidationRule).Cast<IValidationRule>();
  }
}
