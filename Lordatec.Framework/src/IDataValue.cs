namespace Lordatec.Framework;

/// <summary>Interface for dynamically typed data values.</summary>
public interface IDataValue : IData
{
    /// <summary>Value of the data.</summary>
    object? Value { get; }
}
