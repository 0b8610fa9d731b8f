/*
 * Converts enums and nullable enums to and from JSON strings. Reading parses the string by name
 * without regard to case. Writing formats the value with options.EnumFormat and then applies
 * options.Case; both settings come from SerializationOptionsScope.Current.
 */
using System;
using Lordatec.Framework.Common.Serialization;
using Newtonsoft.Json;

namespace Lordatec.Framework.Common.Json.Converters
{
    public class EnumConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
            => objectType.IsEnum || IsNullableEnum(objectType);

        private static bool IsNullableEnum(Type objectType)
            => Nullable.GetUnderlyingType(objectType)?.IsEnum == true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // For Color? this unwraps to Color. Enum.Parse needs the plain enum type.
            var enumType = objectType.IsEnum ? objectType : Nullable.GetUnderlyingType(objectType);
            Check.Argument(enumType != null, "{0} is not a enum or nullable enum type", objectType);

            if (reader.TokenType == JsonToken.Null)
            {
                // IsGenericType stands in for "is nullable" here, so a null for a plain enum
                // target fails this check.
                Check.Format(objectType.IsGenericType, "Cannot convert null value to {0}", objectType.FullName);
                return null;
            }

            var enumString = serializer.Deserialize<string>(reader);
            if (enumString == null)
            {
                // Same rule as above, for a string token that deserializes to null.
                Check.Format(objectType.IsGenericType, "Cannot convert null value to {0}", objectType.FullName);
                return null;
            }

            // Because case is ignored, "RED" and "red" both parse to Color.Red. Enum.Parse also
            // accepts numeric strings and comma-separated flag names.
            return Enum.Parse(enumType, enumString, ignoreCase: true);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            var options = SerializationOptionsScope.Current;
            var enumValue = (Enum)value;
            // With EnumFormat "D", Color.Red = 1 is written as "1". With no format it is written
            // as "Red".
            var enumString = string.IsNullOrEmpty(options.EnumFormat)
                ? enumValue.ToString()
                : enumValue.ToString(options.EnumFormat);

            switch (options.Case)
            {
                case Case.Upper:
                    enumString = enumString.ToUpperInvariant();
                    // Each casing branch jumps to Case.None so that serialization happens in one
                    // place. For example, "Red" under Case.Upper becomes "RED". Any other Case
                    // value reaches default and throws.
                    goto case Case.None;
                case Case.Lower:
                    enumString = enumString.ToLowerInvariant();
                    goto case Case.None;
                case Case.None:
                    serializer.Serialize(writer, enumString);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
