/*
 * Checks that items stay sorted by the comparer and that items with equal keys keep the order they
 * arrived in.
 */
namespace Lordatec.Framework.Presentation.Tests;

public class SortedObservableCollectionTests
{
  [Fact]
  public void Keeps_items_in_comparer_order_and_equal_items_in_insertion_order()
  {
    var collection = new SortedObservableCollection<(int Key, string Name)>((x, y) => x.Key.CompareTo(y.Key));

    collection.Add((3, "c"));
    collection.Add((1, "a"));
    // Index 0 is not kept: b1 lands after a because of its key.
    collection.Insert(0, (2, "b1"));
    collection.Add((2, "b2"));

    Assert.Equal(["a", "b1", "b2", "c"], collection.Select(i => i.Name));
  }
}
