namespace Lordatec.Framework;

/// <summary>Data in order; a path element of type Index selects one item.</summary>
public interface IDataList : IData, IList<IData>
{
}
