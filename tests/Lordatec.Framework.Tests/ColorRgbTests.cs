using Lordatec.Framework.Extensions;

namespace Lordatec.Framework.Tests;

public class ColorRgbTests
{
    [Theory]
    [InlineData("#FF8000", "FF8000")]
    [InlineData("00ff7f", "00FF7F")]
    [InlineData("#abc", "AABBCC")]
    public void Html_color_is_parsed_and_written_back_as_hex(string html, string hex)
    {
        Assert.Equal(hex, ColorRgb.FromHtml(html).ToHex());
    }

    [Fact]
    public void Malformed_html_color_is_rejected()
    {
        Assert.Throws<FormatException>(() => ColorRgb.FromHtml("#12345"));
    }
}
