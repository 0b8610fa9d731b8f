using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

/// <summary>
/// Provides mapping functionality between objects and dictionaries.
/// </summary>
public class DictionarySelector : ISelectConvertOperation, ISelectMappingOperation, ISelectPopulateOperation {
  Selection<ConvertOperation>? ISelectConvertOperation.Select(Type sourceType, Type targetType) {
    // IData dictionaries are excluded here so DataMapper handles them.
    if (sourceType.IsGenericIDictionary() && targetType.IsGenericIDictionary() && !typeof(IData).IsAssignableFrom(targetType)) {
      // An interface target gets a Dictionary created by the conversion; a concrete target must
      // have a parameterless constructor.
      if (!targetType.IsInterface && !targetType.IsDefaultConstructable()) return null;
      var sourceKeyType = sourceType.GetGenericIDictionaryKeyType();
      var sourceValueType = sourceType.GetGenericIDictionaryValueType();
      var targetKeyType = targetType.GetGenericIDictionaryKeyType();
      var targetValueType = targetType.GetGenericIDictionaryValueType();
      var method = typeof(DictionarySelector).GetMethod(nameof(DictionarySelector.ConvertDictionaries))!
        .MakeGenericMethod(sourceKeyType, sourceValueType, targetType, targetKeyType, targetValueType);
      // Bound to this instance because ConvertDictionaries is an instance method.
      return new(method.CreateDelegate<ConvertOperation>(this), ExactTypesUsed.None);
    }
    return null;
  }

  /// <summary>
  /// Unlike conversion, IData targets are not excluded and constructability is not checked, since
  /// the target already exists.
  /// </summary>
  Selection<PopulateOperation>? ISelectPopulateOperation.Select(Type sourceType, Type targetType) {
    if (sourceType.IsGenericIDictionary() && targetType.IsGenericIDictionary()) {
      var sourceKeyType = sourceType.GetGenericIDictionaryKeyType();
      var sourceValueType = sourceType.GetGenericIDictionaryValueType();
      var targetKeyType = targetType.GetGenericIDictionaryKeyType();
      var targetValueType = targetType.GetGenericIDictionaryValueType();
      var method = typeof(DictionarySelector).GetMethod(nameof(DictionarySelector.PopulateDictionaries))!
        .MakeGenericMethod(sourceKeyType, sourceValueType, targetType, targetKeyType, targetValueType);
      return new(method.CreateDelegate<PopulateOperation>(this), ExactTypesUsed.None);
    }
    return null;
  }

  /// <summary>
  /// Converts a dictionary to another dictionary.
  /// </summary>
  /// <typeparam name="TSourceKey">The source key type.</typeparam>
  /// <typeparam name="TSourceValue">The source value type.</typeparam>
  /// <typeparam name="TTarget">The target type.</typeparam>
  /// <typeparam name="TTargetKey">The target key type.</typeparam>
  /// <typeparam name="TTargetValue">The target value type.</typeparam>
  /// <param name="source">The source object.</param>
  /// <returns>The populated target object.</returns>
  public object ConvertDictionaries<TSourceKey, TSourceValue, TTarget, TTargetKey, TTargetValue>(object source) where TTarget : IDictionary<TTargetKey, TTargetValue> {
    var sourceDict = (IDictionary<TSourceKey, TSourceValue>)source;
    IDictionary<TTargetKey, TTargetValue> targetDict;
    if (typeof(TTarget).IsInterface) {
      // ToDictionary throws if two source keys convert to the same target key.
      targetDict = sourceDict.ToDictionary(kvp => kvp.Key.ConvertTo<TTargetKey>(), kvp => kvp.Value.ConvertTo<TTargetValue>());
    } else {
      targetDict = Activator.CreateInstance<TTarget>();
      foreach (var kvp in sourceDict) {
        // Add throws on a duplicate converted key, e.g. the strings "1" and "01" both becoming 1.
        targetDict.Add(kvp.Key.ConvertTo<TTargetKey>(), kvp.Value.ConvertTo<TTargetValue>());
      }
    }
    return targetDict;
  }

  /// <summary>
  /// Populates a dictionary to another dictionary.
  /// </summary>
  /// <typeparam name="TSourceKey">The source key type.</typeparam>
  /// <typeparam name="TSourceValue">The source value type.</typeparam>
  /// <typeparam name="TTarget">The target type.</typeparam>
  /// <typeparam name="TTargetKey">The target key type.</typeparam>
  /// <typeparam name="TTargetValue">The target value type.</typeparam>
  /// <param name="source">The source object.</param>
  /// <param name="target">The target object.</param>
  public void PopulateDictionaries<TSourceKey, TSourceValue, TTarget, TTargetKey, TTargetValue>(
    object source,
    object target) where TTarget : IDictionary<TTargetKey, TTargetValue> {

    var sourceDict = (IDictionary<TSourceKey, TSourceValue>)source;
    var targetDict = (TTarget)target;
    // Populate replaces the contents: existing target entries are removed before copying.
    targetDict.Clear();
    foreach (var kvp in sourceDict) {
      targetDict.Add(kvp.Key.ConvertTo<TTargetKey>(), kvp.Value.ConvertTo<TTargetValue>());
    }
  }
}
