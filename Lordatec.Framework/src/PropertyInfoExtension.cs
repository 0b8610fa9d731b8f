/*
 * Caches per-property reflection results: the attributes of a given type found on a property and
 * on same-named properties of related interfaces, whether any such attribute exists, and compiled
 * getter and setter delegates built from expression trees. Every dictionary is read and filled
 * under one shared lock, so a lookup and its insert happen together, and entries are never
 * removed. The attribute and IsDefined caches come in two variants chosen by includeInherited,
 * each keyed first by attribute type and then by PropertyInfo. Getters and setters are made by
 * closing private generic factories over the property's declaring and value types through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Lordatec.Framework
{
  /// <summary>
  /// Extensions for <see cref="PropertyInfo"/>.
  /// </summary>
  public static class PropertyInfoExtension
  {
    /// <summary>
    /// The one lock behind every cache here; C# lock is reentrant for the owning thread, which
    /// matters because IsCustomAttributeDefined holds it while GetCustomAttributesOfType takes it
    /// again.
    /// </summary>
    private static readonly object CacheLock = new object();

    /// <summary>
    /// Keyed by attribute type, then by property; lists hold attributes as object so one dictionary
    /// serves every TAttribute. This variant is used when includeInherited is true.
    /// </summary>
    private static readonly Dictionary<Type, Dictionary<PropertyInfo, List<object>>> CustomAttributesCacheInherited =
      new Dictionary<Type, Dictionary<PropertyInfo, List<object>>>();

    private static readonly Dictionary<Type, Dictionary<PropertyInfo, List<object>>> CustomAttributesCache =
      new Dictionary<Type, Dictionary<PropertyInfo, List<object>>>();

    private static readonly Dictionary<Type, Dictionary<PropertyInfo, bool>> IsDefinedCacheInherited =
      new Dictionary<Type, Dictionary<PropertyInfo, bool>>();

    private static readonly Dictionary<Type, Dictionary<PropertyInfo, bool>> IsDefinedCache =
      new Dictionary<Type, Dictionary<PropertyInfo, bool>>();

    /// <summary>
    /// Resolved once so GetGetterFunc can close the generic factory over concrete types at runtime;
    /// the setter field below works the same way.
    /// </summary>
    private static readonly MethodInfo CreateTypedGetterDelegateMethodInfo = typeof(PropertyInfoExtension).GetMethod(nameof(CreateTypedGetterDelegate), BindingFlags.NonPublic | BindingFlags.Static);

    /// <summary>
    /// One compiled getter per PropertyInfo, added once and never removed, so the cache grows with
    /// each distinct property requested.
    /// </summary>
    private static readonly Dictionary<PropertyInfo, Func<object, object>> GetterCache = new Dictionary<PropertyInfo, Func<object, object>>();

    private static readonly MethodInfo CreateTypedSetterDelegateMethodInfo = typeof(PropertyInfoExtension).GetMethod(nameof(CreateTypedSetterDelegate), BindingFlags.NonPublic | BindingFlags.Static);

    private static readonly Dictionary<PropertyInfo, Action<object, object>> SetterCache = new Dictionary<PropertyInfo, Action<object, object>>();

    /// <summary>
    /// Returns all custom attributes of the specified type of the specified property.
    /// </summary>
    public static IEnumerable<TAttribute> GetCustomAttributesOfType<TAttribute>(this PropertyInfo property, bool includeInherited)
    {
      Check.ArgumentNotNull(property, nameof(property));
      Check.Argument(property.DeclaringType != null, "property has no DeclaringType");

      lock (CacheLock)
      {
        var attributesCache = includeInherited ? CustomAttributesCacheInherited : CustomAttributesCache;
        if (!attributesCache.TryGetValue(typeof(TAttribute), out var propertyToAttrsMap))
        {
          propertyToAttrsMap = new Dictionary<PropertyInfo, List<object>>();
          attributesCache[typeof(TAttribute)] = propertyToAttrsMap;
        }
        if (propertyToAttrsMap.TryGetValue(property, out var attrs))
        {
          // Later calls for the same attribute type and property do no reflection and read the
          // stored list.
          return attrs.Cast<TAttribute>();
        }

        // Materialized as a list before storing, so the cache holds computed attributes rather
        // than a deferred query that would rerun reflection on each enumeration.
        attrs = GetCustomAttributesOfTypeIntern<TAttribute>(property, includeInherited).Cast<object>().ToList();
        propertyToAttrsMap[property] = attrs;
        return attrs.Cast<TAttribute>();
      }
    }

    private static IEnumerable<TAttribute> GetCustomAttributesOfTypeIntern<TAttribute>(PropertyInfo property, bool includeInherited)
    {
      IEnumerable<TAttribute> attrs;
      // For a property declared on an interface, Attribute.GetCustomAttributes is skipped and its
      // attributes come only from the interface lookup below.
      if (!property.DeclaringType.IsInterface)
      {
        attrs = Attribute.GetCustomAttributes(property, includeInherited).Where(attr => attr is TAttribute).Cast<TAttribute>().ToList();
      }
      else
      {
        attrs = Array.Empty<TAttribute>();
      }
      // For each type returned by GetInterfacesIncludingMe, looks up a property with the same name
      // and keeps its matching attributes; types lacking it give null, dropped by WhereNotNull.
      // Matching is by name only, so any same-named interface property contributes.
      var interfaceAttrs = property.DeclaringType.GetInterfacesIncludingMe().Select(t => t.GetProperty(property.Name)).WhereNotNull().SelectMany(pi => pi.GetCustomAttributes(includeInherited).Where(attr => attr is TAttribute)).Cast<TAttribute>().ToList();

      return attrs.Concat(interfaceAttrs);
    }

    /// <summary>
    /// Return true whatever an attribute of type T is defined.
    /// </summary>
    public static bool IsCustomAttributeDefined<TAttribute>(this PropertyInfo property, bool includeInherited)
    {
      Check.ArgumentNotNull(property, nameof(property));
      Check.Argument(property.DeclaringType != null, "property has no DeclaringType");

      lock (CacheLock)
      {
        var isDefinedCache = includeInherited ? IsDefinedCacheInherited : IsDefinedCache;
        if (!isDefinedCache.TryGetValue(typeof(TAttribute), out var propertyIsDefinedMap))
        {
          propertyIsDefinedMap = new Dictionary<PropertyInfo, bool>();
          isDefinedCache[typeof(TAttribute)] = propertyIsDefinedMap;
        }
        if (propertyIsDefinedMap.TryGetValue(property, out var isDefined))
        {
          return isDefined;
        }

        // Runs while CacheLock is held; the nested attribute lookups take the same lock again on
        // this thread.
        isDefined = IsCustomAttributeDefinedIntern<TAttribute>(property, includeInherited);
        propertyIsDefinedMap[property] = isDefined;
        return isDefined;
      }
    }

    private static bool IsCustomAttributeDefinedIntern<TAttribute>(PropertyInfo property, bool includeInherited)
    {
      // This call already covers same-named interface properties and fills the attribute cache as
      // a side effect.
      if (GetCustomAttributesOfType<TAttribute>(property, includeInherited).Any())
      {
        return true;
      }
      // If not, maybe we implement some interface that defines that attribute
      return property.DeclaringType.GetInterfaces()
          .Any(t =>
          {
            var interfaceProp = t.GetProperty(property.Name);
            // The interface property is read with includeInherited false, whatever the caller
            // asked for.
            return interfaceProp != null && GetCustomAttributesOfType<TAttribute>(interfaceProp, false).Any();
          });
    }

    public static bool IsExplicitInterfaceImplementation(this PropertyInfo property)
    {
      Check.ArgumentNotNull(property, nameof(property));

      // Prefers the getter and falls back to the setter, non-public accessors included, so
      // write-only properties are checked too.
      var m = property.GetGetMethod(true) ?? property.GetSetMethod(true);
      // An explicit interface implementation compiles to an accessor that is private, virtual and
      // sealed, so all three flags together identify it; a property without accessors gives false.
      return m != null && m.IsVirtual && m.IsPrivate && m.IsFinal;
    }

    /// <summary>
    /// Gets a <see cref="Func{TResult}"/> to get the value of the property.
    /// </summary>
    public static Func<object, object> GetGetterFunc(
        this PropertyInfo property)
    {
      lock (CacheLock)
      {
        if (GetterCache.TryGetValue(property, out var t))
        {
          return t;
        }
        var propertyDeclaringType = property.DeclaringType;
        Check.ArgumentNotNull(propertyDeclaringType, nameof(propertyDeclaringType));
        // Example: for a string property declared on Customer this closes
        // CreateTypedGetterDelegate<Customer, string>, invokes it with the property and stores the
        // compiled delegate.
        t = (Func<object, object>)CreateTypedGetterDelegateMethodInfo
            .MakeGenericMethod(propertyDeclaringType, property.PropertyType)
            .Invoke(null, new object[] { property });
        // Add cannot hit a duplicate key because the lookup and insert share the same lock.
        GetterCache.Add(property, t);
        return t;
      }
    }

    /// <summary>
    /// Gets a <see cref="Action{TResult}"/> to set the value of the property.
    /// </summary>
    public static Action<object, object> GetSetterAction(this PropertyInfo property)
    {
      lock (CacheLock)
      {
        if (SetterCache.TryGetValue(property, out Action<object, object> t))
        {
          return t;
        }
        Check.ArgumentNotNull(property.DeclaringType, nameof(property.DeclaringType));
        t = (Action<object, object>)CreateTypedSetterDelegateMethodInfo
            .MakeGenericMethod(property.DeclaringType, property.PropertyType)
            .Invoke(null, new object[] { property });
        SetterCache.Add(property, t);

        return t;
      }
    }

    private static Func<object, object> CreateTypedGetterDelegate<TOwner, TProperty>(PropertyInfo propertyInfo)
    {
      var instanceParameter = Expression.Parameter(typeof(object), "o");
      var instanceCasted = Expression.Convert(instanceParameter, typeof(TOwner));
      Check.ArgumentNotNull(propertyInfo, "propertyInfo");
      // GetGetMethod without arguments returns only a public getter, so a property whose getter is
      // non-public or absent throws ArgumentNullException here.
      var propInstanceValue = Expression.Call(
          instanceCasted,
          propertyInfo.GetGetMethod() ?? throw new ArgumentNullException());
      // Boxes value-type results so one delegate type fits every property; an int property returns
      // a boxed int.
      var propInstanceValueCasted = Expression.Convert(
          propInstanceValue, typeof(object));
      return Expression.Lambda<Func<object, object>>(
          propInstanceValueCasted,
          instanceParameter).Compile();
    }

    private static Action<object, object> CreateTypedSetterDelegate<TOwner, TProperty>(PropertyInfo propertyInfo)
    {
      var instanceParameter = Expression.Parameter(typeof(object), "o");
      var valueParameter = Expression.Parameter(typeof(object), "v");

      var instanceCasted = Expression.Convert(instanceParameter, typeof(TOwner));
      // Unboxes or casts the value to TProperty, so a value of the wrong type fails when the
      // delegate runs, not when it is built.
      var valueCasted = Expression.Convert(valueParameter, typeof(TProperty));

      Check.ArgumentNotNull(propertyInfo, "propertyInfo");
      // Compiles (o, v) => ((TOwner)o).setter((TProperty)v); as with the getter, only a public
      // setter is accepted.
      return Expression.Lambda<Action<object, object>>(
          Expression.Call(
              instanceCasted,
              propertyInfo.GetSetMethod() ?? throw new ArgumentNullException(),
              valueCasted),
          instanceParameter,
          valueParameter).Compile();
    }
  }
}
