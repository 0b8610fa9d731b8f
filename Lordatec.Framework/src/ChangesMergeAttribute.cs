namespace Lordatec.Framework;

/// <summary>
/// Marks a property whose value is itself a change-tracked model (such as the current page of a
/// wizard). Like <see cref="IgnoreChangesAttribute"/>, only its presence on the property counts.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ChangesMergeAttribute : Attribute
{
}
