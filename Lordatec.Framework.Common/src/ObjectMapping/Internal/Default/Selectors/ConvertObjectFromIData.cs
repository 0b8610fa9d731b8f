/*
 * Picks a ConvertOperation for a source that is an IDataValue, IDataList or IDataDictionary,
 * chosen by the target type, and returns null when no conversion fits. Selection runs once per
 * type pair through reflection. Generic Converter methods are closed over the target or element
 * type and bound to one shared Converter instance, while the static copy methods are returned as
 * they are. The returned delegates then convert each object, passing nested values through
 * ConvertTo so that inner elements are converted recursively.
 */
namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;
using Lordatec.Framework.DataSchema;

internal static class ConvertObjectFromIData
{
    /// <summary>
    /// Target instance for every delegate made from an instance method of Converter; Converter has
    /// no fields, so one shared instance serves all of them.
    /// </summary>
    static readonly Converter InternalConverter = new();

    /// <summary>
    /// A source type that implements more than one of these interfaces takes the first branch that
    /// matches, in the order value, list, dictionary.
    /// </summary>
    public static ConvertOperation? SelectConversionFromAbstractData(Type sourceType, Type targetType)
    {
        if (typeof(IDataValue).IsAssignableFrom(sourceType))
            return SelectConversionFromDataValue(targetType);

        if (typeof(IDataList).IsAssignableFrom((sourceType)))
            return SelectConversionFromDataList(targetType);

        if (typeof(IDataDictionary).IsAssignableFrom((sourceType)))
            return SelectConversionFromDataDictionary(sourceType, targetType);

        return null;
    }

    /// <summary>
    /// Checks run from the most specific target to the most general, so an IData target is answered
    /// by a copy before any of the dictionary or object rules apply.
    /// </summary>
    private static ConvertOperation? SelectConversionFromDataDictionary(Type sourceType, Type targetType)
    {
        //exact match - just copy
        if (targetType == typeof(IData))
            return Converter.CopyDataDictionary;

        //source is already schema of target
        if (typeof(IDataSchema).IsAssignableFrom(targetType) && targetType.IsAssignableFrom(sourceType))
            return o => o;

        if (typeof(IDataDictionary).IsAssignableFrom(targetType)) //target is a data dictionary
        {
            // True for DataDictionary itself or for any base type or interface it implements, such
            // as IDataDictionary. A new DataDictionary built from the source then satisfies the
            // target.
            if (targetType.IsAssignableFrom(typeof(DataDictionary))) //exactly or basically a DataDictionary: shallow copy
                return Converter.CopyDataDictionary;
            
            //must be inherited from DataDictionary
            if (!typeof(DataDictionary).IsAssignableFrom(targetType) || targetType.GetConstructor(Type.EmptyTypes) == null)
                return null; //constructor must be available

            //deep copy with all sub-elements copied (if needed)
            var convertMethod = typeof(Converter).GetMethod("CopyDerivedDataDictionary")!.MakeGenericMethod(targetType);
            // The checks above ensure that TDerived meets the DataDictionary and new() constraints
            // of CopyDerivedDataDictionary before MakeGenericMethod closes it.
            return (ConvertOperation)Delegate.CreateDelegate(typeof(ConvertOperation), InternalConverter, convertMethod);
        }

        // A data dictionary cannot become a single data value, so no operation is offered.
        if (typeof(IDataValue).IsAssignableFrom(targetType))
            return null;

        // target is a generic dictionary that a Dictionary<,> can be assigned to
        if (targetType.IsGenericIDictionary())
        {
            // For example, a target of IDictionary<string, int> yields key type string and value
            // type int.
            var inner_value_type = targetType.GetGenericIDictionaryValueType();
            var inner_key_type = targetType.GetGenericIDictionaryKeyType();

            // The result is always a Dictionary<,>. A target that cannot hold one, such as
            // SortedDictionary<string, int>, gets no operation.
            if (!targetType.IsAssignableFrom(typeof(Dictionary<,>).MakeGenericType(inner_key_type, inner_value_type)))
                return null;

            var convertMethod = typeof(Converter).GetMethod("ConvertDataDictionaryToGenericDictionary")!.MakeGenericMethod(inner_key_type, inner_value_type);
            return (ConvertOperation)Delegate.CreateDelegate(typeof(ConvertOperation), InternalConverter, convertMethod);
        }

        // A reference type needs a parameterless constructor so the object converter can create
        // it; value types are exempt from this check.
        if (targetType.GetConstructor(Type.EmptyTypes) == null && !targetType.IsValueType)
            return null;

        if (targetType.IsValueType)
        {
            // Structs go through their own method because ConvertDataDictionaryToObject requires a
            // class with new().
            var convertMethod = typeof(Converter).GetMethod("ConvertDataDictionaryToStruct")!.MakeGenericMethod(targetType);
            return (ConvertOperation)Delegate.CreateDelegate(typeof(ConvertOperation), InternalConverter, convertMethod);
        }

        // Only reference types with a public parameterless constructor reach this line.
        var convertToObjectMethod = typeof(Converter).GetMethod("ConvertDataDictionaryToObject")!.MakeGenericMethod(targetType);
        return (ConvertOperation)Delegate.CreateDelegate(typeof(ConvertOperation), InternalConverter, convertToObjectMethod);
    }

    /// <summary>
    /// List targets are tested before IData, and arrays are tested before general collections.
    /// </summary>
    private static ConvertOperation? SelectConversionFromDataList(Type targetType)
    {
        //exact match - just copy
        if (typeof(IDataList).IsAssignableFrom(targetType))
        {
            // Same rule as for dictionaries: DataList or any of its base types or interfaces gets
            // a new DataList.
            if (targetType.IsAssignableFrom(typeof(DataList))) //exactly or basically a DataList: shallow copy
                return Converter.CopyDataList;

            //must be inherited from DataList
            if (!typeof(DataList).IsAssignableFrom(targetType) || targetType.GetConstructor(Type.EmptyTypes) == null)
                return null; //constructor must be available

            var convertMethod = typeof(Converter).GetMethod("CopyDerivedDataList")!.MakeGenericMethod(targetType);
            return (ConvertOperation)Delegate.CreateDelegate(typeof(ConvertOperation), InternalConverter, convertMethod);
        }

        // A plain IData target also receives a new DataList.
        if (targetType == typeof(IData))
            return Converter.CopyDataList;


        // Arrays need their own path because the array method builds the result with ToArray and
        // does not fill a collection.
        if (targetType.IsArray) //target is an array
        {
            var inner_type = targetType.GetElementType();

            //copy into a new array
            var convertMethod = typeof(Converter).GetMethod("ConvertDataListToArray")!.MakeGenericMethod(inner_type!);
            return (ConvertOperation)Delegate.CreateDelegate(typeof(ConvertOperation), InternalConverter, convertMethod);
        }

        // For example, a HashSet<string> target fails the List<> check below even though it
        // provides ICollection<>.
        if (!targetType.ProvidesGenericCollectionInterface())
            return null; //target provides no generic ICollection<> interface support and is no array: can not be populated from IDataList

        var inner = targetType.GetGenericCollectionInnerType();
        // The result is always a List<TInner>. A target of IList<string> or ICollection<string>
        // accepts List<string>, so it passes.
        if (!targetType.IsAssignableFrom(typeof(List<>).MakeGenericType(inner)))
            return null; //can not work with that

        {
            var convertMethod = typeof(Converter).GetMethod("ConvertDataListToCollection")!.MakeGenericMethod(inner);
            return (ConvertOperation)Delegate.CreateDelegate(typeof(ConvertOperation), InternalConverter, convertMethod);
        }
    }

    /// <summary>
    /// IDataValue targets are checked first, then the exact IData target, and every other target
    /// falls back to reading the wrapped value.
    /// </summary>
    private static ConvertOperation? SelectConversionFromDataValue(Type targetType)
    {
        if (typeof(IDataValue).IsAssignableFrom(targetType))
        {
            // DataValue or any of its base types or interfaces receives a new DataValue holding a
            // deep copy of the value.
            if (targetType.IsAssignableFrom(typeof(DataValue)))
                return Converter.CopyDataValue; //exactly or base class of DataValue: copy shallow

            if (!typeof(DataValue).IsAssignableFrom(targetType) || targetType.GetConstructor(Type.EmptyTypes) == null)
                return null; //not derived from DataValue or no default constructor: can not deep copy

            //derived class from DataValue: perform deep copy
            var convertMethod = typeof(Converter).GetMethod("CopyDerivedDataValue")!.MakeGenericMethod(targetType);
            return (ConvertOperation)Delegate.CreateDelegate(typeof(ConvertOperation), InternalConverter, convertMethod);
        }

        //exact match => copy
        if (targetType == typeof(IData))
            return Converter.CopyDataValue;

        //try to read from DataValue to immutable
        return new ConvertOperation((source) => Converter.ConvertDataValueToImmutable(source, targetType));
    }

    /// <summary>
    /// Each method casts its object argument to the interface it expects, so a cast exception is
    /// thrown when a delegate receives a source of another kind.
    /// </summary>
    private class Converter
    {
        public object? ConvertDataDictionaryToStruct<TStruct>(object source) where TStruct : struct
        {
            var data_source = (IDataDictionary)source;

            // Activator returns the struct boxed. SetValue below writes into that box, so target
            // stays an object; unboxing it to TStruct first would make every SetValue change a
            // copy.
            var target = Activator.CreateInstance(typeof(TStruct)) ?? throw new InvalidOperationException("Could not create instance!");
            // Entries are matched to properties by exact name. Keys with no writable property are
            // skipped, and properties with no key keep their default values.
            var target_properties = PropertyCache.GetWritablePropertiesFor(typeof(TStruct)).ToDictionary(pi => pi.Name, pi => pi);

            foreach (var old_data in data_source)
            {
                if (target_properties.TryGetValue(old_data.Key, out var target_prop))
                    target_prop.SetValue(target, old_data.Value!.ConvertTo(target_prop.PropertyType));
            }

            return target;
        }

        public TObject? ConvertDataDictionaryToObject<TObject>(object source) where TObject: class, new()
        {
            var data_source = (IDataDictionary)source;

            var target = new TObject();
            var target_properties = PropertyCache<TObject>.WritableProperties.ToDictionary(pi => pi.Name, pi => pi);

            foreach (var old_data in data_source)
            {
                if (target_properties.TryGetValue(old_data.Key, out var target_prop))
                    target_prop.SetValue(target, old_data.Value!.ConvertTo(target_prop.PropertyType));
            }

            return target;
        }

        public Dictionary<TKey, TValue>? ConvertDataDictionaryToGenericDictionary<TKey, TValue>(object source)
        {
            var data_source = (IDataDictionary)source;

            // ToDictionary throws if two source keys convert to equal TKey values. Its result is
            // then copied into the Dictionary that is returned.
            return new Dictionary<TKey, TValue>(data_source.ToDictionary(
                kvp => kvp.Key.ConvertTo<TKey>(),
                kvp => kvp.Value.ConvertTo<TValue>()
            ));
        }

        public object? CopyDerivedDataDictionary<TDerived>(object source) where TDerived: DataDictionary, new()
        {
            var data_source = (IDataDictionary)source;

            var target_dictionary = new TDerived();

            foreach (var old_data in data_source)
            {
                // The indexer is used for each entry, so every key is stored with its value
                // converted to IData.
                target_dictionary[old_data.Key] = old_data.Value.ConvertTo<IData>();
            }

            return target_dictionary;
        }

        public object? CopyDerivedDataList<TDerived>(object source) where TDerived : DataList, new()
        {
            var target_list = new TDerived();

            foreach (var old_data in (IDataList)source)
                target_list.Add(old_data.ConvertTo<IData>());

            return target_list;
        }

        public object ConvertDataListToArray<TInner>(object source)
        {
            // Elements keep their order, and each one is converted to TInner on its own.
            return ((IDataList)source).Select(d => d.ConvertTo<TInner>()).ToArray();
        }

        public object? CopyDerivedDataValue<TDerived>(object source) where TDerived:DataValue, new()
        {
            var data_source = (IDataValue)source;

            var data_target = new TDerived();

            // The wrapped value is converted to object, and the new derived instance takes the
            // result.
            data_target.Value = data_source.Value.ConvertTo(typeof(object));

            return data_target;
        }

        public object ConvertDataListToCollection<TInner>(object source)
        {
            return ((IDataList)source).Select(d => d.ConvertTo<TInner>()).ToList();
        }

        public static object? CopyDataDictionary(object source) =>
            new DataDictionary(
                ((IDataDictionary)source).ToDictionary(
                    kvp => kvp.Key,
                    kvp => kvp.Value.ConvertTo<IData>()));

        public static object? CopyDataList(object source)
        {
            return new DataList(((IDataList)source).Select(d => d.ConvertTo<IData>()));
        }

        public static object? CopyDataValue(object source)
        {
            // The wrapped value is deep-copied, so the new DataValue shares no mutable state with
            // the source.
            return new DataValue(((IDataValue)source).Value.DeepCopy());
        }

        public static object ConvertDataValueToImmutable(object source, Type targetType)                
        {            
            // When the conversion yields null, the target type's default is returned instead; for
            // example, an int target receives 0.
            return ((IDataValue)source).Value.ConvertTo(targetType) ?? targetType.CreateDefault();
        }
    }
}
