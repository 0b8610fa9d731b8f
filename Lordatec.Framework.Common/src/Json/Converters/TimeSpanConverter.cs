/*
 * Converts TimeSpan and TimeSpan? using SerializationOptionsScope.Current. Reading always treats a
 * non-null token as a string and parses it, either freely or against the configured formats.
 * Writing passes the value straight to the writer when no formats and no provider are set;
 * otherwise it writes a string in the "c" format or the first configured format.
 */
using System;
using System.Linq;
using Lordatec.Framework.Common.Serialization;
using Newtonsoft.Json;

namespace Lordatec.Framework.Common.Json.Converters
{
    public class TimeSpanConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
            => objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                if (!objectType.IsNullableType())
                    throw new JsonSerializationException("Cannot convert null value to " + objectType.FullName);
                return null;
            }

            var options = SerializationOptionsScope.Current;
            var str = serializer.Deserialize<string>(reader);
            // ParseExact accepts input matching any listed format, while writing uses only the
            // first. A value written by this converter therefore reads back, and the other formats
            // serve as extra input forms.
            return options.TimeSpanFormats.IsNullOrEmpty()
                ? TimeSpan.Parse(str, options.FormatProvider)
                : TimeSpan.ParseExact(str, options.TimeSpanFormats, options.FormatProvider);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var options = SerializationOptionsScope.Current;
            var timeSpan = (TimeSpan)value;

            if (options.TimeSpanFormats.IsNullOrEmpty() && options.FormatProvider == null)
            {
                writer.WriteValue(timeSpan);
                return;
            }

            // When only a provider is set, the constant "c" format applies: 1 day, 2 h, 3 min
            // gives "1.02:03:00".
            var str = options.TimeSpanFormats.IsNullOrEmpty()
                ? timeSpan.ToString("c", options.FormatProvider)
                : timeSpan.ToString(options.TimeSpanFormats.First(), options.FormatProvider);
            serializer.Serialize(writer, str);
        }
    }
}
