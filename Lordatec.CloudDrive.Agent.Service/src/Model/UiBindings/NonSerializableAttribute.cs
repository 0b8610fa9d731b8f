namespace Lordatec.CloudDrive.Agent.Service.Model.UiBindings;

/// <summary>
/// Marks a model property that holds a service, not data.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NonSerializableAttribute : Attribute;
