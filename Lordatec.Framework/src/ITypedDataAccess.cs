namespace Lordatec.Framework;

/// <summary>
/// Marks an interface whose properties are read and written on an <see cref="IData"/> structure
/// (a proxy maps each property to a data path); instances may reveal it through <see cref="IRevealData"/>.
/// </summary>
public interface ITypedDataAccess
{
}
