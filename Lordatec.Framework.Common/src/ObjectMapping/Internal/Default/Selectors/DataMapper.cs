/*
 * Chooses conversion and population operations that move values between plain objects and the
 * IData tree (DataDictionary, DataList, DataValue), and hands out interface proxies over IData.
 * Each Select method tests the source and target types in a fixed order. It returns a delegate to
 * one of the static workers below, wrapped in a Selection carrying the flags from
 * GetExactTypesUsed, or null when the pair does not apply. The workers convert nested values
 * through ConvertTo<IData>, so properties, list items and dictionary values are handled by
 * whatever operation is selected for their own runtime type. The constructor sets a static
 * resolver, which every mapper instance shares.
 */
using System.Collections;
using Lordatec.Framework.DataSchema;
using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

/// <summary>
/// Provides mapping functionality between objects and <see cref="IData"/> objects.
/// </summary>
public class DataMapper : ISelectConvertOperation, ISelectMappingOperation, ISelectPopulateOperation, ISelectProxyOperation {
  /// <summary>
  /// Called with the source data, false for the DICOM flag, and the interface type that the proxy
  /// selection was asked for.
  /// </summary>
  readonly Func<IData, bool, Type, object> _createProxy;

  /// <summary>
  /// Creates the data mapper.
  /// </summary>
  /// <param name="resolveDataType">Resolves the data type names of value schemas ("DataType/..."); handed on to
  /// <see cref="DataValueSchemaExtension.ResolveDataType"/>.</param>
  /// <param name="createProxy">Creates the interface proxy over data: the data, whether it is DICOM data, and the
  /// interface type.</param>
  public DataMapper(Func<string, IDataType?> resolveDataType, Func<IData, bool, Type, object> createProxy) {
    Check.ArgumentNotNull(resolveDataType, nameof(resolveDataType));
    Check.ArgumentNotNull(createProxy, nameof(createProxy));

    // This is a static member, so it applies to every user of DataValueSchemaExtension, not only
    // this instance; the mapper constructed last sets it.
    DataValueSchemaExtension.ResolveDataType = resolveDataType;
    _createProxy = createProxy;
  }

  /// <summary>
  /// Data gets a proxy for an interface type; this framework holds no DICOM data.
  /// </summary>
  ProxyOperation ISelectProxyOperation.Select(Type sourceType, Type proxyType) {
    // Only IData sources with interface targets qualify; any other pair returns null, leaving it
    // to other selectors.
    if (!typeof(IData).IsAssignableFrom(sourceType) || !proxyType.IsInterface) return null;
    return source => _createProxy((IData)source, false, proxyType);
  }

  /// <summary>
  /// Determines if the types used to match source and destination have to be exactly the same
  /// (i.e. implements <see cref="AbstractData"/>) or if they might be derived classes or interface implementations.
  /// </summary>
  /// <param name="sourceType">The source type used.</param>
  /// <param name="targetType">The target type used.</param>
  /// <returns>The <see cref="ExactTypesUsed"/>.</returns>
  static ExactTypesUsed GetExactTypesUsed(Type sourceType, Type targetType) {
    // Worked cases: two IData types give SourceAndTarget; a source deriving from AbstractData with
    // a non-IData target gives Source; a non-IData source with an AbstractData target gives
    // Target; two unrelated plain types give None.
    if (typeof(IData).IsAssignableFrom(sourceType) && typeof(IData).IsAssignableFrom(targetType)) {
      return ExactTypesUsed.SourceAndTarget;
    }
    if (typeof(AbstractData).IsAssignableFrom(sourceType)) {
      return typeof(IData).IsAssignableFrom(targetType) ? ExactTypesUsed.SourceAndTarget : ExactTypesUsed.Source;
    }
    if (typeof(AbstractData).IsAssignableFrom(targetType)) {
      return typeof(IData).IsAssignableFrom(sourceType) ? ExactTypesUsed.SourceAndTarget : ExactTypesUsed.Target;
    }
    return ExactTypesUsed.None;
  }
  
  Selection<ConvertOperation> ISelectConvertOperation.Select(Type sourceType, Type targetType) {
    var exactTypes = GetExactTypesUsed(sourceType, targetType);
    // AbstractData sources first get a chance at conversion out of data; if that finds nothing,
    // the rules below that produce IData are tried.
    if (typeof(AbstractData).IsAssignableFrom(sourceType)) {
      var conv = ConvertObjectFromIData.SelectConversionFromAbstractData(sourceType, targetType);
      if (conv != null) return new Selection<ConvertOperation>(conv, exactTypes);
    }
    // From here on only IData targets are handled.
    if (!typeof(IData).IsAssignableFrom(targetType)) return null;
    // A list target demands an enumerable source; otherwise null is returned rather than falling
    // through to the later rules.
    if (typeof(IDataList).IsAssignableFrom(targetType)) {
      if (!typeof(IEnumerable).IsAssignableFrom(sourceType)) return null;
      return new Selection<ConvertOperation>(ConvertObjectToDataList, exactTypes);
    }
    // Tested before the IDataDictionary rule, so a string-keyed dictionary has its entries copied
    // rather than its properties.
    if (sourceType.IsGenericIDictionaryWithStringKey() && typeof(IData).IsAssignableFrom(targetType)) {
      return new Selection<ConvertOperation>(ConvertStringDictionary, exactTypes);
    }
    if (typeof(IDataDictionary).IsAssignableFrom(targetType)) {
      return new Selection<ConvertOperation>(ConvertObject, exactTypes);
    }
    // Tested before the enumerable rule, so an immutable type that is also enumerable becomes one
    // DataValue; arrays skip this rule and become a DataList below.
    if (sourceType.IsImmutableType() && !sourceType.IsArray) {
      return new Selection<ConvertOperation>(ConvertImmutable, exactTypes);
    }
    if (typeof(IEnumerable).IsAssignableFrom(sourceType)) {
      return new Selection<ConvertOperation>(ConvertObjectToDataList, exactTypes);
    }
    // Any other source is read property by property; ConvertObject may still wrap it as a
    // DataValue.
    return new Selection<ConvertOperation>(ConvertObject, exactTypes);
  }

  /// <summary>
  /// Mirrors the convert selection but fills an existing target; it returns null for an IData
  /// target that is neither a dictionary, a list nor a DataValue fed from an immutable source.
  /// </summary>
  Selection<PopulateOperation> ISelectPopulateOperation.Select(Type sourceType, Type targetType) {
    var exactTypes = GetExactTypesUsed(sourceType, targetType);
    if (typeof(AbstractData).IsAssignableFrom(sourceType)) {
      var conv = PopulateObjectFromIData.SelectPopulateOperationFromAbstractData(sourceType, targetType);
      if (conv != null) return new Selection<PopulateOperation>(conv, exactTypes);
    }
    if (!typeof(IData).IsAssignableFrom(targetType)) return null;
    if (typeof(IDataDictionary).IsAssignableFrom(targetType)) {
      if (sourceType.IsGenericIDictionaryWithStringKey()) {
        return new Selection<PopulateOperation>(PopulateDictionaryFromDictionary, exactTypes);
      }
      // Uses the same reflection-based filler as the string-keyed case.
      if (typeof(IDataDictionary).IsAssignableFrom(sourceType)) {
        return new Selection<PopulateOperation>(PopulateDictionaryFromDictionary, exactTypes);
      }
      // Other sources add one entry per readable property.
      return new Selection<PopulateOperation>(PopulateDictionaryFromObject, exactTypes);
    }
    if (typeof(IDataList).IsAssignableFrom(targetType)) {
      if (!typeof(IEnumerable).IsAssignableFrom(sourceType)) return null;
      return new Selection<PopulateOperation>(PopulateList, exactTypes);
    }
    // A DataValue target takes an immutable source as its raw Value.
    if (sourceType.IsImmutableType() && typeof(DataValue).IsAssignableFrom(targetType)) {
      return new Selection<PopulateOperation>(PopulateImmutable, exactTypes);
    }
    return null;
  }

  /// <summary>
  /// Converts an object to a <see cref="DataDictionary"/>.
  /// </summary>
  /// <param name="source">The source object.</param>
  /// <returns>The <see cref="DataDictionary"/> or <see cref="DataValue"/> object.</returns>
  static object ConvertObject(object source) {
    var sourceType = source.GetType();
    // Indexers are dropped, since GetValue with null index arguments cannot read them.
    var properties = PropertyCache.GetReadablePropertiesFor(sourceType)
      .Where(pi => !pi.GetIndexParameters().Any()).ToList();
    // A class always yields a DataDictionary, which is empty if it has no properties; a struct
    // with no readable properties is wrapped whole as a DataValue.
    if (sourceType.IsClass || properties.Count > 0) {
      var dict = new DataDictionary();
      foreach (var pi in properties) {
        var objValue = pi.GetValue(source, null);
        // A null property value becomes an empty DataValue, so its key is still present.
        var value = objValue != null ? objValue.ConvertTo<IData>() : new DataValue();
        dict.Add(pi.Name, value);
      }
      return dict;
    }
    return new DataValue(source);
  }

  static void PopulateDictionaryFromObject(object source, object target) {
    var targetDict = (IDataDictionary)target;
    // Entries are added to whatever the target already holds; it is not cleared first.
    foreach (var pi in PropertyCache.GetReadablePropertiesFor(source.GetType())) {
      var objValue = pi.GetValue(source, null);
      var value = objValue != null ? objValue.ConvertTo<IData>() : new DataValue();
      targetDict.Add(pi.Name, value);
    }
  }

  static object ConvertStringDictionary(object source) {
    var dict = new DataDictionary();
    // The value type T of the source's IDictionary<string, T> is known only at run time, so the
    // generic filler is closed over it by reflection and invoked as a static method.
    typeof(DataDictionaryFiller).GetMethod(nameof(DataDictionaryFiller.FillDataDictionaryFromDictionary),
      System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)!
      .MakeGenericMethod(source.GetType().GetGenericIDictionaryValueType())
      .Invoke(null, new[] {source, dict});
    return dict;
  }

  /// <summary>
  /// Same reflection path as ConvertStringDictionary, but it writes into the caller's target
  /// without clearing it.
  /// </summary>
  static void PopulateDictionaryFromDictionary(object source, object target) {
    typeof(DataDictionaryFiller).GetMethod(nameof(DataDictionaryFiller.FillDataDictionaryFromDictionary),
      System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)!
      .MakeGenericMethod(source.GetType().GetGenericIDictionaryValueType())
      .Invoke(null, new[] {source, target!});
  }

  static object ConvertObjectToDataList(object source) {
    var list = new DataList();
    FillDataListFromEnumerable((IEnumerable)source, list);
    return list;
  }
  
  static void PopulateList(object source, object target) {
    FillDataListFromEnumerable((IEnumerable)source, (IDataList)target);
  }

  /// <summary>
  /// Items are appended in enumeration order; a null item becomes a DataValue holding null, so
  /// positions are kept.
  /// </summary>
  static void FillDataListFromEnumerable(IEnumerable enumerable, IDataList targetList) {
    foreach (var value in enumerable) {
      targetList.Add(value != null ? value.ConvertTo<IData>() : new DataValue((object?)null));
    }
  }

  static object ConvertImmutable(object source) {
    return new DataValue(source);
  }
    
  /// <summary>
  /// Overwrites the Value of the existing DataValue instead of replacing the object.
  /// </summary>
  static void PopulateImmutable(object source, object target) {
    ((DataValue)target).Value = source;
  }
    
  /// <summary>
  /// Helper class to fill a data dictionary from another data dictionary or dictionary.
  /// </summary>
  private static class DataDictionaryFiller {
    /// <summary>
    /// Values equal to default(T) are stored as a DataValue of that default without conversion; for
    /// example, the entry "a" → 0 in a Dictionary&lt;string, int&gt; becomes DataValue(0).
    /// </summary>
    public static void FillDataDictionaryFromDictionary<T>(IDictionary<string, T> sourceDict, IDataDictionary targetDict) {
      foreach (var kvp in sourceDict) {
        var value = kvp.Value;
        var dataValue = !Equals(value, default(T)) ? value!.ConvertTo<IData>() : new DataValue(default(T));
        targetDict.Add(kvp.Key, dataValue);
      }
    }
  }
}
