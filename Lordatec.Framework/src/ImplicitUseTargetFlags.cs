using System;

namespace Lordatec.Framework;

/// <summary>
///     Could be used on attributes and causes ReSharper
///     to not mark unused symbols marked with such attributes.
/// </summary>
[Flags]
public enum ImplicitUseTargetFlags
{
    /// <summary>Entities marked with attribute are considered used.</summary>
    Default = Itself,

    /// <summary>Indicates that marked symbol is used implicitly (e.g. via reflection, in external library)</summary>
    Itself = 1,

    /// <summary>Indicates that symbols inside are used.</summary>
    Members = 2,

    /// <summary>Indicates that symbols inside are used.</summary>
    WithMembers = Itself | Members,
}
