namespace Lordatec.Framework;

/// <summary>
/// Path navigation shared by all data: a Name element steps into an <see cref="IDataDictionary"/>,
/// an Index element into an <see cref="IDataList"/>.
/// </summary>
public abstract class AbstractData : IData
{
    /// <summary>
    /// Returns null when a step is missing or does not fit the data there, e.g. a name on a list.
    /// </summary>
    public virtual IData? GetData(DataPath path)
    {
        Check.ArgumentNotNull(path, nameof(path));

        IData? current = this;
        foreach (var element in path.Elements)
        {
            if (current == null || element.Type == DataPathElementType.EndOfPath)
                break;

            current = GetChild(current, element);
        }

        return current;
    }

    public IData? GetData(string path) => GetData(new DataPath(path));

    /// <summary>
    /// Missing steps are created: a dictionary before a name, a list before an index. A list index
    /// equal to the count appends; a larger one is rejected.
    /// </summary>
    public virtual void SetData(DataPath path, IData? data)
    {
        Check.ArgumentNotNull(path, nameof(path));
        Check.Argument(path.FirstElement.Type != DataPathElementType.EndOfPath, "Cannot set data at an empty path");

        var elements = path.Elements.Where(e => e.Type != DataPathElementType.EndOfPath).ToList();
        IData current = this;
        for (var i = 0; i < elements.Count - 1; i++)
        {
            var child = GetChild(current, elements[i]);
            if (child == null)
            {
                child = elements[i + 1].Type == DataPathElementType.Index ? new DataList() : new DataDictionary();
                SetChild(current, elements[i], child, path);
            }

            current = child;
        }

        SetChild(current, elements[^1], data, path);
    }

    public void SetData(string path, IData? data) => SetData(new DataPath(path), data);

    private static IData? GetChild(IData parent, DataPathElement element)
    {
        switch (element.Type)
        {
            case DataPathElementType.Name:
                return parent is IDataDictionary dictionary && dictionary.TryGetValue(element.Name!, out var value) ? value : null;
            case DataPathElementType.Index:
                return parent is IDataList list && element.Index >= 0 && element.Index < list.Count ? list[element.Index] : null;
            default:
                return parent;
        }
    }

    private static void SetChild(IData parent, DataPathElement element, IData? child, DataPath path)
    {
        if (element.Type == DataPathElementType.Name)
        {
            Check.State(parent is IDataDictionary, "Cannot set {0}: no IDataDictionary at {1}", path.PathString, element.Name);
            ((IDataDictionary)parent)[element.Name!] = child!;
            return;
        }

        Check.State(parent is IDataList, "Cannot set {0}: no IDataList at [{1}]", path.PathString, element.Index);
        var list = (IDataList)parent;
        Check.ArgumentRange(element.Index >= 0 && element.Index <= list.Count, "Index {0} of path {1} is out of range", element.Index, path.PathString);
        if (element.Index == list.Count)
            list.Add(child!);
        else
            list[element.Index] = child!;
    }
}
