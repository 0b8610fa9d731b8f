namespace Lordatec.Framework;

/// <summary>
/// Describes an error for the user; translatable descriptions also implement
/// <see cref="ITranslatableText"/>, the others give their text through ToString.
/// </summary>
public interface IDescribeError
{
}
