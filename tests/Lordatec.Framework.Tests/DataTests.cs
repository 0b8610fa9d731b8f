/*
 * Exercises a tree of DataDictionary, DataList and DataValue through path strings. SetData builds
 * the missing containers along a path, GetData gives null where a path leads nowhere, lists grow
 * one item at a time, and equality and hash codes follow content.
 */
namespace Lordatec.Framework.Tests;

public class DataTests
{
    [Fact]
    public void SetData_creates_the_dictionaries_and_lists_on_the_path_and_GetData_finds_the_value()
    {
        var root = new DataDictionary();

        // Index [0] makes sources a list, and the name after it makes that item a dictionary.
        root.SetData("backup.sources[0].path", new DataValue(@"C:\Data"));

        var sources = Assert.IsType<DataList>(root.GetData("backup.sources"));
        Assert.Single(sources);
        Assert.Equal(new DataValue(@"C:\Data"), root.GetData("backup.sources[0].path"));
        // The empty path names the root itself.
        Assert.Same(root, root.GetData(""));
    }

    [Theory]
    [InlineData("missing")]
    [InlineData("a[5]")]
    [InlineData("a[0].x")]
    [InlineData("a.x")]
    public void Path_that_leads_nowhere_gives_null(string path)
    {
        // Here a is a one-item list of values, so these paths fail in different ways: an index
        // past its end, a name under a value, and a name on a list.
        var root = new DataDictionary { { "a", new DataList { new DataValue(1) } } };

        Assert.Null(root.GetData(path));
    }

    [Fact]
    public void A_list_grows_by_one_item_at_a_time_and_a_value_holds_no_children()
    {
        var root = new DataDictionary { { "a", new DataList() }, { "v", new DataValue(1) } };

        root.SetData("a[0]", new DataValue(1));
        root.SetData("a[0]", new DataValue(2));

        Assert.Equal(new DataList { new DataValue(2) }, root.GetData("a"));
        // The list a holds one item, so index 2 would leave a gap and is refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => root.SetData("a[2]", new DataValue(3)));
        Assert.Throws<InvalidOperationException>(() => root.SetData("v.x", new DataValue(3)));
        Assert.Throws<ArgumentException>(() => root.SetData("", new DataValue(3)));
    }

    [Fact]
    public void Data_compares_by_content()
    {
        var left = new DataDictionary { { "a", new DataList { new DataValue(1), new DataValue("x") } } };
        var right = new DataDictionary { { "a", new DataList { new DataValue(1), new DataValue("x") } } };

        Assert.Equal(left, right);
        Assert.Equal(left.GetHashCode(), right.GetHashCode());

        right.SetData("a[1]", new DataValue("y"));
        Assert.NotEqual(left, right);
    }
}
