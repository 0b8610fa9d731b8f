/*
 * Picks a populate delegate from the abstract data interface the source type implements: a data
 * value, a data list or a data dictionary. It returns null when no interface or target shape fits.
 * Generic Populator methods are closed over the target's element or value type through reflection
 * and bound to one shared Populator instance. Each populator casts its object arguments and fills
 * the target in place. Nested items are handed to Map.ConvertTo or Map.Populate, so they go back
 * through the mapping system.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

internal static class PopulateObjectFromIData
{
    /// <summary>
    /// The instance that the instance-method delegates from Delegate.CreateDelegate are bound to.
    /// It holds no fields.
    /// </summary>
    private static readonly Populator InternalPopulator = new Populator();

    public static Extensions.PopulateOperation? SelectPopulateOperationFromAbstractData(Type sourceType,
        Type targetType)
    {
        // The checks run in a fixed order. A type that implements more than one of these
        // interfaces takes the first match: value, then list, then dictionary.
        if (typeof(IDataValue).IsAssignableFrom(sourceType)) return SelectPopulateOperationFromDataValue(targetType);

        if (typeof(IDataList).IsAssignableFrom(sourceType)) return SelectPopulateOperationFromDataList(targetType);

        if (typeof(IDataDictionary).IsAssignableFrom(sourceType))
            return SelectPopulateOperationFromDataDictionary(targetType);

        return null;
    }

    private static Extensions.PopulateOperation SelectPopulateOperationFromDataDictionary(Type targetType)
    {
        // Targets of type IDictionary<string, TValue> are filled key by key. Any other target is
        // filled property by property.
        if (targetType.IsGenericIDictionaryWithStringKey())
        {
            var specificMethod = typeof(Populator).GetMethod(nameof(Populator.PopulateDictionaryFromDataDictionary))!
                .MakeGenericMethod(targetType.GetGenericIDictionaryValueType());

            // The closed generic method has the (object?, object?) shape of PopulateOperation, so
            // it can be bound to InternalPopulator as a delegate.
            return (Extensions.PopulateOperation)Delegate.CreateDelegate(typeof(Extensions.PopulateOperation),
                InternalPopulator, specificMethod);
        }

        return Populator.PopulateObjectFromDataDictionary;
    }

    private static Extensions.PopulateOperation? SelectPopulateOperationFromDataList(Type targetType)
    {
        // Arrays implement ICollection<T> but throw on Clear and Add, so they get no populate
        // operation.
        if (targetType.IsArray) return null;

        if (!targetType.ProvidesGenericCollectionInterface()) return null;

        var innerType = targetType.GetGenericCollectionInnerType();
        // The populator casts the target to ICollection<TInner>, so the target must implement that
        // exact closed interface.
        if (!typeof(ICollection<>).MakeGenericType(innerType).IsAssignableFrom(targetType)) return null;

        var specificMethod = typeof(Populator).GetMethod(nameof(Populator.PopulateCollectionFromDataList))!
            .MakeGenericMethod(innerType);

        return (Extensions.PopulateOperation)Delegate.CreateDelegate(typeof(Extensions.PopulateOperation),
            InternalPopulator, specificMethod);
    }

    private static Extensions.PopulateOperation SelectPopulateOperationFromDataValue(Type targetType)
    {
        // DataValue targets get their Value copied over. Any other target is filled from the
        // wrapped value.
        if (typeof(DataValue).IsAssignableFrom(targetType)) return Populator.PopulateDataValue;

        return Populator.PopulateObjectFromDataValue;
    }

    private class Populator
    {
        public void PopulateDictionaryFromDataDictionary<TValue>(object? source, object? target)
        {
            var sourceAsDataDictionary = (IDataDictionary)source!;
            var targetAsDictionary = (IDictionary<string, TValue>)target!;

            // Clearing first means the target ends up with only the source's entries. Existing
            // entries are replaced, not merged.
            targetAsDictionary.Clear();

            foreach (var sourceItem in sourceAsDataDictionary)
                targetAsDictionary.Add(sourceItem.Key,
                    Map.ConvertTo<TValue>(sourceItem.Value));
        }

        public void PopulateCollectionFromDataList<TInner>(object? source, object? target)
        {
            var sourceAsDataList = (IDataList)source!;
            var targetAsCollection = (ICollection<TInner>)target!;

            targetAsCollection.Clear();

            foreach (var innerItem in sourceAsDataList.Select(s => Map.ConvertTo<TInner>(s)))
                targetAsCollection.Add(innerItem);
        }

        public static void PopulateObjectFromDataDictionary(object? source, object? target)
        {
            var sourceAsDataDictionary = (IDataDictionary)source!;
            // Properties marked ImmutableAttribute are never written. Names in the writable
            // property cache are already unique, so ToDictionary gets no duplicate keys.
            var propertyList = PropertyCache.GetWritablePropertiesFor(target!.GetType()).Where(pi => !pi.IsCustomAttributeDefined<ImmutableAttribute>(true)).ToDictionary(pi => pi.Name, pi => pi);

            // Source keys with no matching writable property are skipped.
            foreach (var sourceItem in sourceAsDataDictionary.Where(pair => propertyList.ContainsKey(pair.Key)))
            {
                var targetProperty = propertyList[sourceItem.Key];

                // Properties of immutable types are always replaced with a converted value.
                if (targetProperty.PropertyType.IsImmutableType())
                {
                    targetProperty.SetValue(target,
                        Map.ConvertTo(sourceItem.Value, targetProperty.PropertyType));
                    continue;
                }

                // A mutable property that is null gets a newly converted value. A non-null one is
                // populated in place, so its object reference is kept. That branch needs the
                // source item to be IData.
                var originalValue = targetProperty.GetValue(target);
                if (originalValue == null)
                {
                    var mappedValue = Map.ConvertTo(sourceItem.Value, targetProperty.PropertyType);
                    targetProperty.SetValue(target, mappedValue);
                }
                else
                {
                    Map.Populate((IData)sourceItem.Value, originalValue, MappingOptions.Current);
                }
            }
        }

        public static void PopulateObjectFromDataValue(object? source, object? target)
        {
            var sourceAsDataValue = (IDataValue)source!;

            // The wrapped value is unwrapped, and the target is populated from it.
            Map.Populate(sourceAsDataValue.Value, target);
        }

        public static void PopulateDataValue(object? source, object? target)
        {
            var sourceAsDataValue = (IDataValue)source!;
            var targetAsDataValue = (DataValue)target!;

            targetAsDataValue.Value = sourceAsDataValue.Value;
        }
    }
}
