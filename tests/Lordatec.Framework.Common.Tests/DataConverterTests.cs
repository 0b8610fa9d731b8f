/*
 * Checks that DataConverter, given JSON naming types by "$type", creates the TimeSpan value but
 * not the StringBuilder value.
 */
using System.Text;
using Lordatec.Framework.Common.Json.Converters;
using Newtonsoft.Json;

namespace Lordatec.Framework.Common.Tests;

public class DataConverterTests
{
    [Fact]
    public void Only_known_types_named_in_the_JSON_are_created()
    {
        var settings = new JsonSerializerSettings { Converters = { new DataConverter() } };
        const string json = """
            {"wait":{"$type":"System.TimeSpan, System.Private.CoreLib","$value":"00:01:00"},
             "text":{"$type":"System.Text.StringBuilder, System.Private.CoreLib","$value":{"Capacity":5}}}
            """;

        var data = (IDataDictionary)JsonConvert.DeserializeObject<IData>(json, settings)!;

        Assert.Equal(TimeSpan.FromMinutes(1), ((IDataValue)data["wait"]).Value);
        // The StringBuilder named in the JSON must not be constructed.
        Assert.IsNotType<StringBuilder>(((IDataValue)data["text"]).Value);
    }
}
