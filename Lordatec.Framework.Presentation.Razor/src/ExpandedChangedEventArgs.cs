/*
 * Immutable event data pairing an item with an IsExpanded flag, both fixed at construction.
 */
namespace Lordatec.Framework.Presentation.Razor;

public sealed class ExpandedChangedEventArgs<TItem>
{
  public ExpandedChangedEventArgs(bool isExpanded, TItem item)
  {
    IsExpanded = isExpanded;
    Item = item;
  }

  public bool IsExpanded { get; }
  public TItem Item { get; }
}
