/*
 * Builds a dictionary once from this assembly's BuildConfigurationAttribute entries, skipping any
 * with an empty key or value; Get returns null for unknown keys, and a duplicate key makes
 * ToDictionary throw during initialization.
 */
namespace Lordatec.CloudDrive.Agent.Service;

public static class BuildConfiguration
{
    private static readonly Dictionary<string, string> Values = typeof(BuildConfiguration).Assembly.GetCustomAttributes(typeof(BuildConfigurationAttribute), inherit: false)
        .Cast<BuildConfigurationAttribute>()
        .Where(a => !string.IsNullOrEmpty(a.Key) && !string.IsNullOrEmpty(a.Value))
        .ToDictionary(a => a.Key!, a => a.Value!);

    public static string? Get(string key)
        => Values.GetValueOrDefault(key);
}
