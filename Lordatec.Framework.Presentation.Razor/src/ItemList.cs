namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// The items of a selection component, each with an id that the element reports back, and the
/// selected one. An item keeps its id while it stays in the list; ids start at 1, so the default
/// entry (id 0) stands for no item.
/// </summary>
public sealed class ItemList<TItem>
{
  private ulong _nextId = 1;

  /// <summary>
  /// An item with its id.
  /// </summary>
  public readonly record struct Entry(ulong Id, TItem Item);

  public List<Entry> Entries { get; private set; } = [];

  public int Count => Entries.Count;

  /// <summary>
  /// Index of the selected entry in <see cref="Entries"/>, -1 when none is selected.
  /// </summary>
  public int SelectedIndex { get; private set; } = -1;

  public Entry SelectedEntry => SelectedIndex >= 0 ? Entries[SelectedIndex] : default;

  /// <summary>
  /// Replaces the items; the selected item stays selected if it is still there.
  /// </summary>
  public void Assign(IEnumerable<TItem>? items)
  {
    var previous = Entries;
    var selectedItem = SelectedIndex >= 0 ? previous[SelectedIndex].Item : default;
    var hadSelection = SelectedIndex >= 0;

    Entries = [];
    foreach (var item in items ?? [])
    {
      // Equal items that were there before keep their ids, in order.
      var index = previous.FindIndex(e => Equals(e.Item, item));
      if (index >= 0)
      {
        Entries.Add(previous[index]);
        previous.RemoveAt(index);
      }
      else
      {
        Entries.Add(new Entry(_nextId++, item));
      }
    }

    SelectedIndex = hadSelection ? IndexOf(selectedItem) : -1;
  }

  public bool IsSelectedItem(TItem item) => SelectedIndex >= 0 && Equals(Entries[SelectedIndex].Item, item);

  /// <summary>
  /// Selects the item, or nothing when it is not in the list.
  /// </summary>
  /// <returns>Whether the selection has changed.</returns>
  public bool SetSelectedItem(TItem? item)
  {
    var index = IndexOf(item);
    if (index == SelectedIndex)
      return false;

    SelectedIndex = index;
    return true;
  }

  public bool TryGetItem(ulong id, out TItem item)
  {
    var index = Entries.FindIndex(e => e.Id == id);
    item = index >= 0 ? Entries[index].Item : default!;
    return index >= 0;
  }

  private int IndexOf(TItem? item) => item is null ? -1 : Entries.FindIndex(e => Equals(e.Item, item));
}
