/*
 * Builds, once for each type T, cached lists of the public instance properties of T and of the
 * types that GetBaseTypes returns for it. Each list is filled by walking those types in turn,
 * keeping a property only if no property with the same name is already in the list, so every name
 * appears once. AllProperties keeps every such property. ReadableProperties and WritableProperties
 * keep only those with a public getter or setter, and they also drop indexers. The three lists are
 * computed by static field initializers when the class is first used, and the accessor methods
 * return those same instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

namespace Lordatec.Framework;

public static class PropertyCache<T>
{
    /// <summary>
    /// Static field initializers run in textual order, so this field must stay above the three
    /// lists that read it, or they would see null when they run; ToList fixes the sequence so
    /// GetBaseTypes runs only once.
    /// </summary>
    private static readonly IEnumerable<Type> TypeAndBaseTypes = new[] { typeof(T) }.Concat(typeof(T).GetBaseTypes()).ToList();
    /// <summary>
    /// One list is the accumulator for every type, and the name filter checks that same list while
    /// it grows. A property whose name is already present, for example one hidden with new in a
    /// derived type, is skipped, so the first one reached by name is kept.
    /// </summary>
    public static readonly IEnumerable<PropertyInfo> AllProperties = TypeAndBaseTypes.Aggregate(new List<PropertyInfo>(), (propertyInfos, type) =>
                                                                                                                          {
                                                                                                                              propertyInfos.AddRange(type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                                                                                                                                         .Where(propertyInfo => propertyInfos.All(pi => pi.Name != propertyInfo.Name)));
                                                                                                                              return propertyInfos;
                                                                                                                          })
                                                              .ToList();

    /// <summary>
    /// CanRead alone also accepts a property whose getter is private, so GetGetMethod(false)
    /// additionally requires a public getter. Indexers are removed only after names have been
    /// de-duplicated.
    /// </summary>
    public static readonly IEnumerable<PropertyInfo> ReadableProperties = TypeAndBaseTypes.Aggregate(new List<PropertyInfo>(), (propertyInfos, type) =>
                                                                                                                                {
                                                                                                                                    propertyInfos.AddRange(type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                                                                                                                                               .Where(propertyInfo => propertyInfo.CanRead && propertyInfo.GetGetMethod(false) != null)
                                                                                                                                                               .Where(propertyInfo => propertyInfos.All(pi => pi.Name != propertyInfo.Name)));
                                                                                                                                    return propertyInfos;
                                                                                                                                })
                                                                                     .Where(p => !p.GetIndexParameters().Any())
                                                                                     .ToList();

    /// <summary>
    /// The public-setter check excludes properties such as int A { get; private set; }, whose
    /// CanWrite is true but whose setter is not public.
    /// </summary>
    public static readonly IEnumerable<PropertyInfo> WritableProperties = TypeAndBaseTypes.Aggregate(new List<PropertyInfo>(), (propertyInfos, type) =>
                                                                                                                                 {
                                                                                                                                     propertyInfos.AddRange(type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                                                                                                                                                .Where(propertyInfo => propertyInfo.CanWrite && propertyInfo.GetSetMethod(false) != null)
                                                                                                                                                                .Where(propertyInfo => propertyInfos.All(pi => pi.Name != propertyInfo.Name)));
                                                                                                                                     return propertyInfos;
                                                                                                                                 })
                                                                                      .Where(p => !p.GetIndexParameters().Any())
                                                                                      .ToList();

    /// <summary>
    /// Returns the cached list itself and does not build it again, so every caller gets the same
    /// instance.
    /// </summary>
    internal static IEnumerable<PropertyInfo> GetAllProperties()
    {
        return AllProperties;
    }

    /// <summary>
    /// UsedImplicitly tells JetBrains analysis not to flag this member as unused even though no
    /// caller is visible.
    /// </summary>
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
}
