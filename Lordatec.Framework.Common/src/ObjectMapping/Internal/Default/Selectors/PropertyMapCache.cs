/*
 * Pairs each readable property of TSource with the writable property of TTarget that has the same
 * name. The pairs are computed once per type pair in a static readonly field. Property types are
 * not compared here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

public static class PropertyMapCache<TSource, TTarget>
{
    private static Dictionary<PropertyInfo, PropertyInfo> PropertiesWithMatchingNames(
        IEnumerable<PropertyInfo> sourcePropertyList,
        IEnumerable<PropertyInfo> targetPropertyList)
    {
        // Source properties with no writable target of the same name are dropped. The names in
        // WritableProperties are unique, so First finds the only match.
        return sourcePropertyList
            .Where(sourceProp => targetPropertyList.Any(targetProp => targetProp.Name == sourceProp.Name))
            .ToDictionary(sourceProp => sourceProp,
                sourceProp => targetPropertyList.First(targetProp => targetProp.Name == sourceProp.Name));
    }

    public static readonly Dictionary<PropertyInfo, PropertyInfo> SourcePropertiesWritableAtTarget =
        PropertiesWithMatchingNames(
            PropertyCache<TSource>.ReadableProperties,
            PropertyCache<TTarget>.WritableProperties);
}
