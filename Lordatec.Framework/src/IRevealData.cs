namespace Lordatec.Framework;

/// <summary>Interface for data objects that have an inner data object.</summary>
public interface IRevealData : ITypedDataAccess
{
    /// <summary>Get the inner data object.</summary>
    /// <returns>The inner data object.</returns>
    IData RevealData();
}
