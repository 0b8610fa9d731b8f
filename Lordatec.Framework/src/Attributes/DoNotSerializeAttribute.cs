using System;

namespace Lordatec.Framework.Attributes;

/// <summary>
///     Specified that a property shall NOT be serialized.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class DoNotSerializeAttribute : Attribute;
