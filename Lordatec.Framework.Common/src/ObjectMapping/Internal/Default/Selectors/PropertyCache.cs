/*
 * Builds lists of the public instance properties of a type: all of them, the readable ones and the
 * writable ones. Each list is computed once per closed PropertyCache<T> type, from static readonly
 * field initializers. The non-generic PropertyCache closes PropertyCache<T> over a runtime Type
 * and calls its internal getter by name through reflection. Each list walks T and then its base
 * types and keeps only the first property found for each name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

public static class PropertyCache
{
    public static IEnumerable<PropertyInfo> GetAllPropertiesFor(Type type)
    {
        var cacheType = typeof(PropertyCache<>).MakeGenericType(type);
        // NonPublic | Static finds the internal static getter, and Invoke is passed a null
        // instance because the getter is static.
        return (IEnumerable<PropertyInfo>)cacheType.GetMethod("GetAllProperties", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;
    }

    public static IEnumerable<PropertyInfo> GetReadablePropertiesFor(Type type)
    {
        var cacheType = typeof(PropertyCache<>).MakeGenericType(type);
        return (IEnumerable<PropertyInfo>)cacheType.GetMethod("GetReadableProperties", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;
    }

    public static IEnumerable<PropertyInfo> GetWritablePropertiesFor(Type type)
    {
        var cacheType = typeof(PropertyCache<>).MakeGenericType(type);
        return (IEnumerable<PropertyInfo>)cacheType.GetMethod("GetWritableProperties", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;
    }
}

public static class PropertyCache<T>
{
    internal static IEnumerable<PropertyInfo> GetAllProperties()
    {
        return AllProperties;
    }

    [UsedImplicitly]
    internal static IEnumerable<PropertyInfo> GetReadableProperties()
    {
        return ReadableProperties;
    }

    [UsedImplicitly]
    internal static IEnumerable<PropertyInfo> GetWritableProperties()
    {
        return WritableProperties;
    }

    /// <summary>
    /// Static field initializers run in textual order. This field must stay above the lists that
    /// read it, or it is still null when they are built. T comes first, so its properties win over
    /// any base type's.
    /// </summary>
    private static readonly IEnumerable<Type> TypeAndBaseTypes =
        (new[] { typeof(T) }).Concat(typeof(T).GetBaseTypes()).ToList();

    /// <summary>
    /// Each type in the walk adds only names not yet in the accumulator. For example, if Derived
    /// and Base both declare Name, only Derived's Name is kept. Indexers are not filtered out of
    /// this list.
    /// </summary>
    public static readonly IEnumerable<PropertyInfo> AllProperties =
        TypeAndBaseTypes
            .Aggregate(new List<PropertyInfo>(), (propertyInfos, type) =>
            {
                propertyInfos.AddRange(type
                    .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(propertyInfo => propertyInfos.All(pi => pi.Name != propertyInfo.Name)));

                return propertyInfos;
            }).ToList();

    public static readonly IEnumerable<PropertyInfo> ReadableProperties =
        TypeAndBaseTypes
            .Aggregate(new List<PropertyInfo>(), (propertyInfos, type) =>
            {
                propertyInfos.AddRange(type
                    .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(propertyInfo => propertyInfo.CanRead && propertyInfo.GetGetMethod(false) != null)
                    .Where(propertyInfo => propertyInfos.All(pi => pi.Name != propertyInfo.Name)));

                return propertyInfos;
            })
            .Where(p => !p.GetIndexParameters().Any()).ToList();

    public static readonly IEnumerable<PropertyInfo> WritableProperties =
        TypeAndBaseTypes
            .Aggregate(new List<PropertyInfo>(), (propertyInfos, type) =>
            {
                propertyInfos.AddRange(type
                    .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(propertyInfo => propertyInfo.CanWrite && propertyInfo.GetSetMethod(false) != null)
                    .Where(propertyInfo => propertyInfos.All(pi => pi.Name != propertyInfo.Name)));

                return propertyInfos;
            })
            .Where(p => !p.GetIndexParameters().Any()).ToList();
}
