namespace Lordatec.Framework;

/// <summary>
///     Interface that defines a translatable string.
/// </summary>
public interface ITranslatableText
{
    /// <summary>
    ///     Context info for translation (NLS).
    /// </summary>
    string NlsContext { get; }

    /// <summary>
    ///     Text message for translation (NLS).
    /// </summary>
    string NlsMessage { get; }

    /// <summary>
    ///     Argumenets for name logical string format (NLS).
    /// </summary>
    object?[]? NlsParameters { get; }
}
