/*
 * Pairs each readable TSource property with the writable TTarget property that has exactly the
 * same name, using PropertyCache lists, and computes the result once for each source and target
 * type pair.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lordatec.Framework;

public static class PropertyMapCache<TSource, TTarget>
{
    private static Dictionary<PropertyInfo, PropertyInfo> PropertiesWithMatchingNames(IEnumerable<PropertyInfo> sourcePropertyList, IEnumerable<PropertyInfo> targetPropertyList)
    {
        // Source properties with no target of the same name are dropped. Because each
        // PropertyCache list holds a name only once, First finds the single match.
        return sourcePropertyList.Where(sourceProp => targetPropertyList.Any(targetProp => targetProp.Name == sourceProp.Name)).ToDictionary(sourceProp => sourceProp, sourceProp => targetPropertyList.First(targetProp => targetProp.Name == sourceProp.Name));
    }

    public static readonly Dictionary<PropertyInfo, PropertyInfo> SourcePropertiesWritableAtTarget = PropertiesWithMatchingNames(PropertyCache<TSource>.ReadableProperties, PropertyCache<TTarget>.WritableProperties);
}
