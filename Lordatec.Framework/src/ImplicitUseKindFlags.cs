using System;

namespace Lordatec.Framework;

/// <summary>
///     Should be used on attributes and causes ReSharper to not mark symbols marked with such attributes
///     as unused (as well as by other usage inspections).
/// </summary>
[Flags]
#pragma warning disable RCS1135 // Declare enum member with zero value (when enum has FlagsAttribute).
public enum ImplicitUseKindFlags
{
    /// <summary>Only entity marked with attribute is considered used.</summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    /// <summary>Indicates implicit access (read/write) on symbol.</summary>
    Access = 1,

    /// <summary>Indicates implicit assignment to symbol.</summary>
    Assign = 2,

    /// <summary>
    ///     Indicates implicit instantiation of a type with fixed constructor signature
    ///     (i.e. attribute constructor, record parameters that have a corresponding property).
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 4,

    /// <summary>
    ///     Indicates implicit instantiation of a type.
    /// </summary>
    InstantiatedNoFixedConstructorSignature = 8,
}
