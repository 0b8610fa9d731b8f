namespace Lordatec.Framework;

/// <summary>
/// Implemented by types that carry an optional dictionary of extra data.
/// </summary>
public interface IHaveAdditionalData
{
    /// <summary>
    ///     Optional additional data which can be transfered over the network.
    /// </summary>
    IDataDictionary? AdditionalData { get; set; }
}
