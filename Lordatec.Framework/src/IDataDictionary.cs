namespace Lordatec.Framework;

/// <summary>Data keyed by name; a path element of type Name selects one entry.</summary>
public interface IDataDictionary : IData, IDictionary<string, IData>
{
}
