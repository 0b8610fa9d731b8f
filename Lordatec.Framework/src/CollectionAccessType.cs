using System;

#pragma warning disable RCS1135 // Declare enum member with zero value (when enum has FlagsAttribute).

namespace Lordatec.Framework;

/// <summary>Specifies what types of access to a collection object are supported/possible.</summary>
[Flags]
public enum CollectionAccessType
{
    /// <summary>
    /// Flags values; UpdatedContent (0x6) includes ModifyExistingContent (0x2).
    /// </summary>
    None = 0x0,
    Read = 0x1,
    ModifyExistingContent = 0x2,
    /// <summary>
    /// Because UpdatedContent contains the 0x2 bit, check it with HasFlag or by masking, not by
    /// equality.
    /// </summary>
    UpdatedContent = 0x6
}
