/*
 * Builds short, cached display names for types by removing the agent and framework namespace
 * prefixes. Generic types list their arguments recursively in brackets, so List<int> becomes
 * "System.Collections.Generic.List`1[Int32]". Primitives use their bare name.
 */
using System.Collections.Concurrent;

namespace Lordatec.CloudDrive.Agent.Common.Logging;

public static class TypeName
{
    private static readonly ConcurrentDictionary<Type, string> Cache = new();
    public static string For(Type type) => Cache.GetOrAdd(type, CreateName);

    private static string CreateName(Type type)
    {
        if (type.IsPrimitive)
            return type.Name;

        if (!type.IsGenericType)
            return RemoveSuperfluousNamespaces(type.FullName ?? string.Empty);

        return $"{RemoveSuperfluousNamespaces(type.Namespace == null ? string.Empty : type.Namespace + ".")}{type.Name}[{string.Join(",", type.GetGenericArguments().Select(CreateName))}]";
    }

    [return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull(nameof(target))]
    public static string? RemoveSuperfluousNamespaces(string? target) =>
        target?.Replace("Lordatec.CloudDrive.Agent.", string.Empty).Replace("Lordatec.Framework.", string.Empty);
}
