/*
 * Checks that DataPath splits text into name and index elements and formats them back, derives
 * parent and child-relative paths, and throws FormatException on malformed text.
 */
namespace Lordatec.Framework.Tests;

public class DataPathTests
{
    [Fact]
    public void Parses_names_and_indexes_and_formats_them_back()
    {
        var path = new DataPath("a.b[2].c");

        // The parsed list ends with EndOfPath, so three names and one index give five elements.
        Assert.Equal(
            new[] { new DataPathElement("a"), new DataPathElement("b"), new DataPathElement(2), new DataPathElement("c"), DataPathElement.EndOfPath },
            path.Elements);
        Assert.Equal("a.b[2].c", new DataPath(path.Elements).PathString);
        // The parent drops the last element, and the child-relative path drops the first.
        Assert.Equal("a.b[2]", path.ParentPath.PathString);
        Assert.Equal("b[2].c", path.ChildRelativePath.PathString);
    }

    [Theory]
    [InlineData("a[x]")]
    [InlineData("a[]")]
    [InlineData("a.")]
    [InlineData("a b")]
    public void Malformed_path_is_rejected(string path)
    {
        Assert.Throws<FormatException>(() => new DataPath(path));
    }

    [Fact]
    public void Empty_path_has_no_parent()
    {
        Assert.Throws<InvalidOperationException>(() => new DataPath("").ParentPath);
    }
}
