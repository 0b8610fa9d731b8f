/*
 * A Newtonsoft.Json converter for DateTime and nullable DateTime that takes its formatting rules
 * from SerializationOptionsScope.Current, read again on every call. When the options set neither
 * DateTimeFormats nor a FormatProvider, reading expects the reader to have produced a date token
 * already, and writing uses the default ConvertToString. Otherwise both directions pass through a
 * string converted with the options.
 */
using System;
using Lordatec.Framework.Common.Serialization;
using Newtonsoft.Json;

namespace Lordatec.Framework.Common.Json.Converters
{
    public class DateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime)
                   || objectType == typeof(DateTime?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null is accepted only for DateTime?; a plain DateTime target throws.
                if (!objectType.IsNullableType())
                    throw new JsonSerializationException("Cannot convert null value to " + objectType.FullName);
                return null;
            }

            var options = SerializationOptionsScope.Current;
            if (options.DateTimeFormats.IsNullOrEmpty() && options.FormatProvider == null)
            {
                // Nothing is parsed on this default path, so a string token fails this check
                // instead of being converted.
                Check.State(reader.TokenType == JsonToken.Date, "reader.TokenType == JsonToken.Date");
                return (DateTime)reader.Value;
            }

            // When formats or a provider are set, the token is read as a string and converted
            // using the options.
            return serializer.Deserialize<string>(reader).ConvertToDateTime(options);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var options = SerializationOptionsScope.Current;
            var dateTime = (DateTime)value;

            if (options.DateTimeFormats.IsNullOrEmpty() && options.FormatProvider == null)
            {
                // The default text goes straight to the writer, while the formatted path below
                // goes through serializer.Serialize.
                var defaultString = dateTime.ConvertToString();
                writer.WriteValue(defaultString);
                return;
            }

            var sdateTime = dateTime.ConvertToString(options);
            serializer.Serialize(writer, sdateTime);
        }
    }
}
