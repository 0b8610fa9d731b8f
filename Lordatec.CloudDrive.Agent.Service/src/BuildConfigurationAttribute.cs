namespace Lordatec.CloudDrive.Agent.Service;

/// <summary>
/// A value set at build time (see the csproj), read through <see cref="BuildConfiguration"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class BuildConfigurationAttribute(string? key, string? value) : Attribute
{
    public string? Key { get; } = key;

    public string? Value { get; } = value;
}
