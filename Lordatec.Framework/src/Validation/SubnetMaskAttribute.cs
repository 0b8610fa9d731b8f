namespace Lordatec.Framework.Validation;

public sealed class SubnetMaskAttribute : MatchesRegexAttribute
{
    /// <summary>
    /// Accepts only contiguous masks: leading 255 octets, one partial octet from the listed values,
    /// then zeros, e.g. 255.255.240.0.
    /// </summary>
    private const string SubNetMaskPattern = @"^(((255\.){3}(254|252|248|240|224|192|128|0))|((255\.){2}(254|252|248|240|224|192|128|0)\.0)|((255\.)(254|252|248|240|224|192|128)(\.0){2})|((255|254|252|248|240|224|192|128)(\.0){3}))$";

    public static readonly string Message = MarkForNls.Nls["Please enter a valid subnet mask. (e.g. 255.255.0.0)"];

    public SubnetMaskAttribute()
    : base(SubNetMaskPattern, Message)
    {
    }
}
