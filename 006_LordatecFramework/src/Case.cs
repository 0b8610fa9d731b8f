namespace Lordatec.Framework;

/// <summary>
/// Letter case applied to a string value; Mixed is the default and leaves text unchanged.
/// </summary>
public enum Case
{
    Mixed,
    Upper,
    Lower
}
