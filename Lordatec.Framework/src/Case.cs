namespace Lordatec.Framework;

/// <summary>
/// Letter case applied to a string value; Mixed is the default and leaves text unchanged.
/// </summary>
public enum Case
{
    Mixed,
    Upper,
    Lower,

    /// <summary>Other names of the values above, as the serialization and mapping options use them.</summary>
    Unchanged = Mixed,
    None = Mixed,
    Uppercase = Upper,
    Lowercase = Lower
}
