/*
 * Selects populate and convert operations that copy same-named properties from one object to
 * another, for types that are not immutable, arrays, generic collections or generic dictionaries.
 * Each Select closes the generic DoPopulate or DoConvert over the concrete types through
 * reflection and returns that as a delegate. DoPopulate walks the property pairs from
 * PropertyMapCache. Immutable target properties receive a converted value. Other target properties
 * are populated in place when they already hold an object, or converted and assigned otherwise, so
 * nested objects are copied deeply. Conversion creates the target with its parameterless
 * constructor and then runs the same populate path.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Lordatec.Framework.Common.Logging;
using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

/// <summary>
/// Provides mapping functionality between any objects.
/// </summary>
public class DeepCopySelector : ISelectPopulateOperation, ISelectMappingOperation, ISelectConvertOperation {
  static ILogger? _logger;
  
  /// <summary>
  /// The logger is created on first use and kept in the static field.
  /// </summary>
  static ILogger Log => _logger ?? (_logger = LoggerFactory.Log4(typeof(DeepCopySelector)));

  Selection<PopulateOperation>? ISelectPopulateOperation.Select(Type sourceType, Type targetType) {
    if (sourceType.IsImmutableType() || targetType.IsImmutableType()) return null;
    if (sourceType.IsArray || targetType.IsArray) return null;
    // Collections and generic dictionaries are left to other selectors.
    if (sourceType.GetInterfaces().Any(i => i.IsGenericCollectionInterface())) return null;
    if (sourceType.IsGenericIDictionary()) return null;
    // Equal types close the operation over the source type for both parameters.
    if (sourceType == targetType) return new(PopulateOperation(sourceType, sourceType), ExactTypesUsed.None);
    if (sourceType.IsAssignableFrom(targetType)) return new(PopulateOperation(sourceType, targetType), ExactTypesUsed.None);
    if (targetType.IsAssignableFrom(sourceType)) return new(PopulateOperation(sourceType, targetType), ExactTypesUsed.None);
    // Unrelated types qualify only if some writable target property has the same name as a
    // readable source property; a source with a readable Name and a target with a settable Name is
    // enough.
    if (PropertyCache.GetWritablePropertiesFor(targetType).Any(info => PropertyCache.GetReadablePropertiesFor(sourceType).Any(info2 => info2.Name == info.Name))) {
      return new(PopulateOperation(sourceType, targetType), ExactTypesUsed.None);
    }
    return null;
  }

  static PopulateOperation PopulateOperation(Type sourceType, Type targetType) {
    var method = typeof(DeepCopySelector).GetMethod(nameof(DeepCopySelector.DoPopulate), BindingFlags.Static | BindingFlags.NonPublic)!.MakeGenericMethod(sourceType, targetType);
    return (PopulateOperation)Delegate.CreateDelegate(typeof(PopulateOperation), null, method);
  }

  internal static void DoPopulate<TSource, TTarget>(object source, object target) {
    try {
      foreach (var sourcePair in PropertyMapCache<TSource, TTarget>.SourcePropertiesWritableAtTarget) {
        var sourceValue = sourcePair.Key.GetValue(source, null);
        if (sourcePair.Value.PropertyType.IsImmutableType()) {
          // Immutable target properties are always replaced with a converted value, never
          // populated in place.
          sourcePair.Value.SetValue(target, Map.ConvertTo(sourceValue, sourcePair.Value.PropertyType), null);
        } else {
          // A write-only target property counts as empty, so the source value is converted and
          // assigned.
          var targetValue = sourcePair.Value.CanRead ? sourcePair.Value.GetValue(target, null) : null;
          if (targetValue != null) {
            // An object already in the target is filled in place and keeps its identity.
            sourceValue.Populate(targetValue);
          } else if (sourceValue != null) {
            sourcePair.Value.SetValue(target, Map.ConvertTo(sourceValue, sourcePair.Value.PropertyType), null);
          }
        }
      }
    } catch (Exception ex) {
      Log.ErrorFormat(ex, "Unexpected exception while populating type {0} from {1}.\n Source: {2}\n Target: {3}", 
        typeof(TTarget).FullName, typeof(TSource).FullName, source, target);
      // The exception is rethrown after logging, so the caller still sees the failure.
      throw;
    }
  }
  
  Selection<ConvertOperation>? ISelectConvertOperation.Select(Type sourceType, Type targetType) {
    if (sourceType.IsArray || targetType.IsArray) return null;
    if (sourceType.IsImmutableType() || targetType.IsImmutableType()) return null;
    if (sourceType.GetInterfaces().Any(i => i.IsGenericCollectionInterface())) return null;
    if (sourceType.IsGenericIDictionary()) return null;
    // A parameterless constructor is needed because DoConvert creates the target with new().
    if (sourceType == targetType && targetType.IsDefaultConstructable()) {
      return new(ConvertOperation(sourceType, sourceType), ExactTypesUsed.None);
    }
    if (targetType.IsAssignableFrom(sourceType) && sourceType.IsDefaultConstructable()) {
      // A type named like its base type plus "Proxy", such as PersonProxy deriving from Person, is
      // converted as its base type, so the copy is a plain base instance.
      if (sourceType.BaseType != null && sourceType.Name.Equals(sourceType.BaseType.Name + "Proxy")) {
        return ((ISelectConvertOperation)this).Select(sourceType.BaseType, targetType);
      }
      // Otherwise the copy has the source's own type, which the target type can hold.
      return new(ConvertOperation(sourceType, sourceType), ExactTypesUsed.None);
    }
    // For unrelated types, a fresh target is created and filled from the matching properties.
    if (targetType.IsDefaultConstructable()) {
      return new(ConvertOperation(sourceType, targetType), ExactTypesUsed.None);
    }
    return null;
  }

  internal ConvertOperation ConvertOperation(Type sourceType, Type targetType) {
    var method = typeof(DeepCopySelector).GetMethod(nameof(DeepCopySelector.DoConvert), BindingFlags.Static | BindingFlags.NonPublic)!.MakeGenericMethod(sourceType, targetType);
    return (ConvertOperation)Delegate.CreateDelegate(typeof(ConvertOperation), null, method);
  }

  internal static object? DoConvert<TSource, TTarget>(object source) where TTarget : new() {
    try {
      return Convert<TTarget>(source);
    } catch (Exception ex) {
      Log.ErrorFormat(ex, "Unexpected exception while converting type {0} to {1}.\n Source: {2}", 
        typeof(TSource).FullName, typeof(TTarget).FullName, source);
      throw;
    }
  }

  [return: NotNull]
  internal static TTarget Convert<TTarget>(object source) where TTarget : new() {
    var target = new TTarget();
    Populate(source, target);
    return target;
  }
  
  internal static void Populate(object source, object target) {
    // The operation is chosen by the runtime types of both objects, and the delegate is rebuilt
    // through reflection on each call.
    PopulateOperation(source.GetType(), target.GetType()).Invoke(source, target);
  }
}
