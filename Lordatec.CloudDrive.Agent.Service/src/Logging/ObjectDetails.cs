/*
 * Builds a short text description of an object for log messages. Types in the agent's own
 * namespaces are rendered as their readable properties in braces, such as {Name="a",Count=3}.
 * Other objects fall back to ToString. The optional suffix is appended only when the result is
 * non-blank.
 */
using System.Collections;
using System.Reflection;
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.Logging;

public static class ObjectDetails
{
    public static string For<T>(T? obj, string? suffix = null)
    {
        if (obj is null)
        {
            return Wrap("<null>", suffix);
        }

        var type = obj.GetType();
        if (type.Namespace?.StartsWith("Lordatec.CloudDrive.Agent.") is true)
        {
            var properties = PropertyCache.GetReadablePropertiesFor(type);
            // An agent type with no readable properties yields an empty string, without the
            // suffix, rather than empty braces.
            if (properties.Count() > 0)
            {
                var details = string.Join(',', properties.Select(p => DetailValue(p, obj)));
                return Wrap(details, suffix);
            }
            else
            {
                return string.Empty;
            }
        }

        return Wrap(obj.ToString(), suffix);
    }

    private static string DetailValue(PropertyInfo propertyInfo, object obj)
    {
        object? value = propertyInfo.GetValue(obj);
        if (value is null)
        {
            value = "null";
        }
        else if (value is string)
        {
            value = $"\"{value}\"";
        }
        else
        {
            var valueType = propertyInfo.PropertyType;
            // Primitive values, and non-primitive values that match none of the branches below,
            // are interpolated as they are.
            if (!valueType.IsPrimitive)
            {
                // Values of Lordatec types use their ToString with namespaces shortened by
                // TypeName.
                if (valueType.Namespace?.StartsWith("Lordatec.") is true)
                {
                    value = TypeName.RemoveSuperfluousNamespaces(value.ToString()) ?? "null";
                }
                else if (value.GetType().IsGenericICollection())
                {
                    // Generic collections collapse to the element type name followed by the count
                    // in brackets. ICollection supplies Count directly; any other sequence is
                    // enumerated to count it.
                    value = $"{TypeName.For(value.GetType().GetGenericICollectionElementType())}[{(value is ICollection collection ? collection.Count : ((IEnumerable)value).Cast<object>().Count())}]";
                }
                else if (value.GetType().IsGenericIEnumerable())
                {
                    value = TypeName.RemoveSuperfluousNamespaces(value.ToString());
                }
            }
        }

        return $"{propertyInfo.Name}={value}";
    }

    private static string Wrap(string? value, string? suffix)
    {
        // Blank content returns an empty string, so no stray braces or suffix reach the log line.
        if (!string.IsNullOrWhiteSpace(value))
        {
            return "{" + value + "}" + suffix;
        }
        return string.Empty;
    }
}
