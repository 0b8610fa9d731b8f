namespace Lordatec.Framework;

/// <summary>
/// Dynamically typed data: a value (<see cref="IDataValue"/>), a list (<see cref="IDataList"/>) or
/// a dictionary (<see cref="IDataDictionary"/>), addressed inside by a <see cref="DataPath"/>.
/// </summary>
public interface IData
{
    /// <summary>Gets the data at the path, the empty path being this data; null when nothing is there.</summary>
    IData? GetData(DataPath path);

    /// <inheritdoc cref="GetData(DataPath)"/>
    IData? GetData(string path);

    /// <summary>Sets the data at the path, creating the dictionaries and lists on the way.</summary>
    void SetData(DataPath path, IData? data);

    /// <inheritdoc cref="SetData(DataPath, IData)"/>
    void SetData(string path, IData? data);
}
