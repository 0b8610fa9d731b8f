/*
 * Converts trees of IData dictionaries, lists and values to and from JSON for Json.NET, guided by
 * an optional data schema taken from the ambient serialization options scope. Writing walks the
 * tree recursively, building a DataPath per child so configured paths can be skipped. Any concrete
 * subclass other than the default DataDictionary, DataList or DataValue is wrapped as
 * {"$datatype": name, "$data": ...}, and a non-primitive raw value is wrapped as {"$type": name,
 * "$value": ...}. Reading first peeks at the token shape to choose dictionary, list or value, then
 * recurses with each child's schema. On failure it logs, skips the rest of the broken value and
 * rethrows, so an enclosing dictionary can drop just that property.
 */
using System;
using System.Reflection;
using Lordatec.Framework.Common.Logging;
using Lordatec.Framework.Common.Serialization;
using Lordatec.Framework.DataSchema;
using Newtonsoft.Json;

namespace Lordatec.Framework.Common.Json.Converters
{
    public class DataConverter : JsonConverter
    {
        /// <summary>
        /// Wrapper keys: "$datatype"/"$data" carry a non-default IData subclass, while
        /// "$type"/"$value" carry the runtime type of a non-primitive raw value inside a data
        /// value.
        /// </summary>
        private const string DATATYPE_KEY  = "$datatype";
        private const string DATADATA_KEY  = "$data";
        private const string VALUETYPE_KEY = "$type";
        private const string DATAVALUE_KEY = "$value";

        /// <summary>
        /// Shared options used whenever a value has no schema: not indented and Case.None.
        /// </summary>
        private static readonly SerializationOptions DefaultOptions = new SerializationOptions(indented: false, Case.None);

        /// <summary>
        /// When true, a value that fails to deserialize becomes null instead of making the whole
        /// read fail.
        /// </summary>
        private readonly bool                        _ignoreMalformedValues;
        private ILogger                              _logger;

        /// <summary>
        /// The logger is created lazily on first use and then cached in _logger.
        /// </summary>
        private ILogger Log => _logger ??= LoggerFactory.Log4(typeof(DataConverter));

        /// <summary>
        /// Reads the ambient options scope. The result is null when no scope is active or when the
        /// current options are not DataSerializationOptions, and callers then run without a schema
        /// or ignore rules.
        /// </summary>
        private static DataSerializationOptions SerializationOptions
        {
            get
            {
                return SerializationOptionsScope.Current as DataSerializationOptions;
            }
        }

        /// <summary>
        /// Sets only whether malformed values are tolerated during reading. Writing is not
        /// affected.
        /// </summary>
        public DataConverter(bool ignoreMalformedValues = false)
        {
            _ignoreMalformedValues = ignoreMalformedValues;
        }

        /// <summary>
        /// Matches IData and every type implementing it, interfaces included.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(IData).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value falls through to the null case in WriteData and is written as JSON
            // null.
            var data = value as IData;

            var schema = SerializationOptions?.DataSchema;
            // Writing starts at the root path, which child paths extend for the ignore check in
            // WriteDataDictionary.
            WriteData(data, new DataPath(), schema, writer, serializer);
        }

        /// <summary>
        /// objectType and existingValue are not used. The concrete result type comes from the JSON
        /// itself, through "$datatype" or the default classes.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var schema = SerializationOptions?.DataSchema;
            return ReadData(reader, schema, serializer);
        }


        private static void WriteType(Type type, JsonWriter writer, string propertyName)
        {
            writer.WritePropertyName(propertyName);
            var value                   = type.GetFullNameWithAssemblyName();
            writer.WriteValue(value);
        }

        /// <summary>
        /// Only dictionary entries are checked against this rule. List items are always written.
        /// </summary>
        private static bool ShallIgnoreDataAtPath(DataPath dataPath)
        {
            if (SerializationOptions?.IgnoreDataAtPath == null)
                return false;

            return SerializationOptions.IgnoreDataAtPath(dataPath.PathString);
        }

        /// <summary>
        /// Dispatch order matters: IDataDictionary and IDataList are tested before IDataValue, so
        /// an object implementing several interfaces is written by the first match. For example, a
        /// DataList subclass becomes {"$datatype":"&lt;its name&gt;","$data":[...]}, while a plain
        /// DataList is written as a bare array.
        /// </summary>
        private void WriteData(IData data, DataPath dataPath, IDataSchema schema, JsonWriter writer, JsonSerializer serializer)
        {
            switch (data)
            {
                case IDataDictionary dictionary:
                    if (dictionary.GetType() != typeof(DataDictionary))
                    {
                        writer.WriteStartObject();
                        WriteType(dictionary.GetType(), writer, DATATYPE_KEY);
                        writer.WritePropertyName(DATADATA_KEY);
                        WriteDataDictionary(dictionary, dataPath, schema as IDataDictionarySchema, writer, serializer);
                        writer.WriteEndObject();
                    }
                    else
                    {
                        WriteDataDictionary(dictionary, dataPath, schema as IDataDictionarySchema, writer, serializer);
                    }
                    break;
                case IDataList list:
                    if (list.GetType() != typeof(DataList))
                    {
                        writer.WriteStartObject();
                        WriteType(list.GetType(), writer, DATATYPE_KEY);
                        writer.WritePropertyName(DATADATA_KEY);
                        WriteDataList(list, dataPath, schema as IDataListSchema, writer, serializer);
                        writer.WriteEndObject();
                    }
                    else
                    {
                        WriteDataList(list, dataPath, schema as IDataListSchema, writer, serializer);
                    }
                    break;
                case IDataValue value:
                    if (value.GetType() != typeof(DataValue))
                    {
                        writer.WriteStartObject();
                        WriteType(value.GetType(), writer, DATATYPE_KEY);
                        writer.WritePropertyName(DATADATA_KEY);
                        WriteDataValue(value, schema as IDataValueSchema, writer, serializer);
                        writer.WriteEndObject();
                    }
                    else
                    {
                        WriteDataValue(value, schema as IDataValueSchema, writer, serializer);
                    }
                    break;
                case null:
                    writer.WriteNull();
                    break;
                default:
                    throw new ArgumentException("Cannot serialize unknown IData subtype " + data.GetType().FullName);
            }
        }

        /// <summary>
        /// Pushes a scope carrying the schema's casing and format provider for the duration of the
        /// nested Serialize call. Disposing the scope at the end of the using block restores the
        /// previous options.
        /// </summary>
        private static void WriteValue(object value, IDataValueSchema schema, JsonWriter writer, JsonSerializer serializer)
        {
            var options = OptionsFromSchema(schema);
            using (var _ = new SerializationOptionsScope(options, serializer))
            {
                serializer.Serialize(writer, value);
            }
        }

        private static SerializationOptions OptionsFromSchema(IDataValueSchema schema)
        {
            if (schema == null)
                return DefaultOptions;

            return new SerializationOptions(indented: false, schema.Case, schema.FormatProvider);
        }

        /// <summary>
        /// A null value is written as JSON null with no wrapper. When reading, it then takes the
        /// Null branch in PeekDataType.
        /// </summary>
        private static void WriteDataValue(IDataValue dataValue, IDataValueSchema schema, JsonWriter writer, JsonSerializer serializer)
        {
            var value = dataValue.Value;

            if (value == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            var type = value.GetType();
            // Primitives are written bare because their JSON token is enough to read them back.
            // Anything else, such as a struct or class, gets its assembly-qualified name under
            // "$type" so ReadValue can deserialize it to that type.
            if (IsJsonPrimitiveType(type))
            {
                WriteValue(value, schema, writer, serializer);
            }
            else
            {
                writer.WriteStartObject();
                WriteType(value.GetType(), writer, VALUETYPE_KEY);
                writer.WritePropertyName(DATAVALUE_KEY);
                WriteValue(value, schema, writer, serializer);
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Item schemas are looked up by position, so item 2 uses GetSchemaForItem(2), and each
        /// item's path extends the list path with its index.
        /// </summary>
        private void WriteDataList(IDataList dataList, DataPath dataPath, IDataListSchema schema, JsonWriter writer, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            for (var index = 0; index < dataList.Count; index++)
            {
                var itemSchema = schema?.GetSchemaForItem(index);
                WriteData(dataList[index], dataPath.GetPathForChild(index), itemSchema, writer, serializer);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// An ignored entry is skipped before its property name is written, so no dangling name is
        /// left in the output.
        /// </summary>
        private void WriteDataDictionary(IDataDictionary dataDictionary, DataPath dataPath, IDataDictionarySchema schema, JsonWriter writer, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var kvp in dataDictionary)
            {
                var childPath = dataPath.GetPathForChild(kvp.Key);

                if (ShallIgnoreDataAtPath(childPath))
                    continue;

                var propertySchema = schema?.GetSchemaForProperty(kvp.Key);
                writer.WritePropertyName(kvp.Key);
                WriteData(kvp.Value, childPath, propertySchema, writer, serializer);
            }
            writer.WriteEndObject();
        }


        /// <summary>
        /// The three shapes an IData node can take in JSON, as decided by PeekDataType.
        /// </summary>
        private enum DataType
        {
            Dictionary,
            List,
            Value
        }

        /// <summary>
        /// Every forward step goes through this method, so a truncated stream always surfaces as a
        /// FormatException rather than a silent stop.
        /// </summary>
        private static void NextToken(JsonReader reader)
        {
            if (!reader.Read())
                throw new FormatException("Unexpected end of JSON token stream");
        }

        private static void CheckToken(JsonToken currentToken, JsonToken expectedToken)
        {
            if (currentToken != expectedToken)
                throw new FormatException($"Expected JSON token {expectedToken} but found {currentToken}");
        }

        /// <summary>
        /// Tests in the same order as WriteData. A null type, for example from an unbound
        /// "$datatype" name, reaches the throw.
        /// </summary>
        private static DataType GetDataTypeFromType(Type type)
        {
            if (typeof(IDataDictionary).IsAssignableFrom(type))
                return DataType.Dictionary;

            if (typeof(IDataList).IsAssignableFrom(type))
                return DataType.List;

            if (typeof(IDataValue).IsAssignableFrom(type))
                return DataType.Value;

            throw new FormatException("Type " + type?.FullName + " expected to be of type IDataDictionary, IDataList or IDataValue");
        }

        /// <summary>
        /// Decides the shape and may move the reader. For a "$datatype" wrapper it reads the name,
        /// moves onto the "$data" content and, for dictionaries, also past that content's
        /// StartObject. For a plain object it moves past StartObject onto the first property or
        /// EndObject. The caller therefore always continues from inside the content.
        /// </summary>
        private DataType PeekDataType(JsonReader reader, out Type specialType)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    NextToken(reader);
                    if (reader.TokenType == JsonToken.PropertyName && reader.Value.Equals(DATATYPE_KEY))
                    {
                        NextToken(reader);
                        specialType = ReadType(reader);
                        NextToken(reader);
                        ReadPropertyName(reader, DATADATA_KEY);
                        NextToken(reader);
                        var specialDataType = GetDataTypeFromType(specialType);
                        if (specialDataType == DataType.Dictionary)
                        {
                            CheckToken(reader.TokenType, JsonToken.StartObject);
                            NextToken(reader);
                        }

                        return specialDataType;
                    }

                    specialType = null;
                    // An object whose first property is "$type" is a wrapped raw value, and the
                    // reader is left on that PropertyName for ReadValue. Any other object,
                    // including {}, is a dictionary.
                    return reader.TokenType == JsonToken.PropertyName && reader.Value.Equals(VALUETYPE_KEY)
                        ? DataType.Value
                        : DataType.Dictionary;
                case JsonToken.StartArray:
                    specialType = null;
                    return DataType.List;

                case JsonToken.Integer:
                case JsonToken.Float:
                case JsonToken.String:
                case JsonToken.Boolean:
                case JsonToken.Null:
                case JsonToken.Date:
                case JsonToken.Bytes:
                    specialType = null;
                    return DataType.Value;
                default:
                    throw new FormatException($"Unexpected JSON token {reader.TokenType} found in PeekDataType()");
            }
        }

        /// <summary>
        /// depth is recorded before PeekDataType moves the reader, so ReadToEndOfValue can find the
        /// token that closes this value. On success, the reader is left on the value's last token.
        /// </summary>
        private IData ReadData(JsonReader reader, IDataSchema schema, JsonSerializer serializer, string propertyName = null)
        {
            var depth = reader.Depth;
            DataType dataType = PeekDataType(reader, out var specialType);
            try
            {
                IData data;
                switch (dataType)
                {
                    case DataType.Dictionary:
                        var dataDict = CreateDataDictionary(specialType);
                        ReadDataDictionary(dataDict, schema as IDataDictionarySchema, reader, serializer);
                        data = dataDict;
                        break;
                    case DataType.List:
                        var dataList = CreateDataList(specialType);
                        ReadDataList(dataList, schema as IDataListSchema, reader, serializer);
                        data = dataList;
                        break;
                    case DataType.Value:
                        var value = ReadValue(schema as IDataValueSchema, reader, serializer, propertyName);
                        data = CreateDataValue(specialType, value);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Invalid datatype " + dataType);
                }

                // if we have a specialtype, then read the closing data-value, etc
                if (specialType != null)
                {
                    NextToken(reader);
                    CheckToken(reader.TokenType, JsonToken.EndObject);
                }

                return data;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to parse JSON data", ex);
                // Positions the reader on the failed value's last token, so the caller's next
                // NextToken lands on a sibling or the parent's end.
                ReadToEndOfValue(reader, depth);
                throw;
            }
        }

        /// <summary>
        /// Falls back to the default class when no type was given or the type has no parameterless
        /// constructor.
        /// </summary>
        private static IDataDictionary CreateDataDictionary(Type type)
        {
            if (type?.GetConstructor(Type.EmptyTypes) == null)
                return new DataDictionary();

            return (IDataDictionary)Activator.CreateInstance(type);
        }

        private static IDataList CreateDataList(Type type)
        {
            if (type?.GetConstructor(Type.EmptyTypes) == null)
                return new DataList();

            return (IDataList)Activator.CreateInstance(type);
        }

        /// <summary>
        /// A special value type must have a constructor taking a single object. Otherwise a plain
        /// DataValue holds the value.
        /// </summary>
        private static IDataValue CreateDataValue(Type type, object value)
        {
            if (type?.GetConstructor(new[] { typeof(object) }) == null)
                return new DataValue(value);

            return (IDataValue)Activator.CreateInstance(type, value);
        }

        private static void ReadPropertyName(JsonReader reader, string expectedPropertyName)
        {
            if (reader.TokenType != JsonToken.PropertyName)
                throw new FormatException($"Expected JSON propertyName token but found {reader.TokenType}");

            if (reader.Value as string != expectedPropertyName)
                throw new FormatException($"Expected JSON property name {expectedPropertyName} but found {reader.Value}");
        }

        /// <summary>
        /// Checks the property name, steps onto its value and binds the type named there.
        /// </summary>
        private Type ReadType(JsonReader reader, string propertyName)
        {
            ReadPropertyName(reader, propertyName);
            NextToken(reader);
            return ReadType(reader);
        }

        /// <summary>
        /// Returns null for a blank name or an unbound type, after logging. Binding uses
        /// Type.GetType without throwing, and only IsKnownType results are returned.
        /// </summary>
        private Type ReadType(JsonReader reader)
        {
            CheckToken(reader.TokenType, JsonToken.String);
            var typeName = reader.Value.ToString();

            if (string.IsNullOrWhiteSpace(typeName))
            {
                Log.ErrorFormat("Failed to get string reader value of {0}", reader.Value);
                return null;
            }

            var type                    = Type.GetType(typeName, false);
            if (type != null && IsKnownType(type))
                return type;

            if (typeName == "Lordatec.DigitalDiagnostics.Size2D, Lordatec.DigitalDiagnostics")
                return typeof(Size2D);

            Log.ErrorFormat("Failed to bind type {0}.", typeName);
            return null;
        }

        /// <summary>
        /// Only the product's own types, the JSON primitive types and the framework's value types
        /// are bound (an array or a generic type only with known element or argument types), so
        /// the JSON can't choose any other type to be created.
        /// </summary>
        private static bool IsKnownType(Type type)
        {
            // Arrays bind by element type: for int[] the check is made on Int32.
            if (type.HasElementType)
                return IsKnownType(type.GetElementType());

            // Generic arguments must be known, and then the generic type itself must pass.
            // Nullable<int> and KeyValuePair<string,int> pass as value types of the core library,
            // while List<int> fails because List is a reference type outside the allowed
            // assemblies.
            if (type.IsGenericType && !Array.TrueForAll(type.GetGenericArguments(), IsKnownType))
                return false;

            return type.Assembly.GetName().Name.StartsWith("Lordatec.", StringComparison.Ordinal)
                || IsJsonPrimitiveType(type)
                || type.IsValueType && type.Assembly == typeof(object).Assembly;
        }

        /// <summary>
        /// Returns null when the reader is not on a "$type" property, meaning the value is a bare
        /// JSON token. An unbound name falls back to object, so the "$value" is still consumed,
        /// just without its declared type.
        /// </summary>
        private Type ReadValueType(JsonReader reader)
        {
            if (reader.TokenType != JsonToken.PropertyName || !reader.Value.Equals(VALUETYPE_KEY))
                return null;

            return ReadType(reader, VALUETYPE_KEY) ?? typeof(object);
        }

        private void ReadDataList(IDataList dataList, IDataListSchema schema, JsonReader reader, JsonSerializer serializer)
        {
            // Unlike a dictionary, the reader is still on StartArray here, because PeekDataType
            // does not move past it for lists.
            CheckToken(reader.TokenType, JsonToken.StartArray);

            NextToken(reader);

            var index = 0;
            while (reader.TokenType != JsonToken.EndArray)
            {
                var itemSchema = schema?.GetSchemaForItem(index);
                // Errors in an item are not caught here. They rise to the ReadData that holds this
                // list, which skips the rest of the list and rethrows.
                var item = ReadData(reader, itemSchema, serializer);

                // ReadData leaves the reader on the item's last token, so this step moves to the
                // next item or to EndArray. An empty array [] goes straight to EndArray.
                NextToken(reader);

                dataList.Add(item);
                index++;
            }

            CheckToken(reader.TokenType, JsonToken.EndArray);
        }

        /// <summary>
        /// Entered with the reader already past StartObject, on the first PropertyName or on
        /// EndObject. When a duplicate key occurs, the later value replaces the earlier one.
        /// </summary>
        private void ReadDataDictionary(IDataDictionary dataDict, IDataDictionarySchema schema, JsonReader reader, JsonSerializer serializer)
        {
            while (reader.TokenType == JsonToken.PropertyName)
            {
                var key = (string)reader.Value;
                NextToken(reader);
                var propertySchema = schema?.GetSchemaForProperty(key);
                IData value;

                try
                {
                    value = ReadData(reader, propertySchema, serializer, key);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat(ex, "Failed to read property {0}", key);

                    // ReadData has read to the last token of the failed value, so the next token is
                    // this dictionary's next PropertyName or its EndObject
                    NextToken(reader);
                    continue;
                }

                NextToken(reader);

                if (dataDict.ContainsKey(key))
                    dataDict[key] = value; // for some reason this is allowed
                else
                    dataDict.Add(key, value);
            }

            CheckToken(reader.TokenType, JsonToken.EndObject);
        }

        /// <summary>
        /// The reader is either on a bare value token or on the "$type" property of a value
        /// wrapper.
        /// </summary>
        private object ReadValue(IDataValueSchema schema, JsonReader reader, JsonSerializer serializer, string propertyName)
        {
            var options = OptionsFromSchema(schema);
            using (var _ = new SerializationOptionsScope(options, serializer))
            {
                try
                {
                    // A schema type is applied only to bare tokens. A "$type" wrapper still needs
                    // its object structure read below, and when the schema gives no type, reading
                    // also falls through below.
                    if (schema != null)
                    {
                        // when $type is specified do not use specified value as type is determined from schema
                        if (reader.TokenType != JsonToken.PropertyName || !reader.Value.Equals(VALUETYPE_KEY))
                        {
                            // if schema has type, use that type. If it does not match, an exception is thrown, but then another manual handling would need to be implemented
                            var valueType = schema.GetValueType();
                            if (valueType != null)
                                return serializer.Deserialize(reader, valueType);
                        }
                    }

                    // if we haven't been able to get the type from a schema, read actual type
                    Type type = ReadValueType(reader);
                    // A bare token is deserialized without a target type, so its CLR type is
                    // whatever the serializer picks for that token.
                    if (type == null)
                        return serializer.Deserialize(reader);

                    // Steps from the "$type" string to "$value" and then onto its content. After
                    // that content, the next step must land on the wrapper's EndObject.
                    NextToken(reader);
                    ReadPropertyName(reader, DATAVALUE_KEY);
                    NextToken(reader);

                    var value = serializer.Deserialize(reader, type);

                    NextToken(reader);
                    CheckToken(reader.TokenType, JsonToken.EndObject);

                    return value;
                }
                catch (Exception ex)
                {
                    // Logging includes the property name when the value came from a dictionary
                    // entry.
                    if (propertyName.IsNullOrEmpty())
                        Log.ErrorFormat(ex, "Failed to parse JSON value '{0}'", reader.Value);
                    else
                        Log.ErrorFormat(ex, "Failed to parse value '{0}' of JSON property '{1}'", reader.Value, propertyName);

                    // The value becomes null here, and ReadData wraps it as a data value as if it
                    // had been read.
                    if (_ignoreMalformedValues)
                        return null;

                    throw;
                }
            }
        }

        /// <summary>
        /// The loop also runs while the reader is on a Start token at the original depth. For
        /// example, a failure at StartObject of {"a":1} at depth 1 steps through "a" and 1 at depth
        /// 2 and stops on EndObject at depth 1. A failed primitive at depth 1 does not move the
        /// reader at all.
        /// </summary>
        private static void ReadToEndOfValue(JsonReader reader, int depth)
        {
            // A value ends on a token at the depth it started at: the value itself, or the end of
            // its object or array.
            while (reader.Depth > depth || reader.TokenType is JsonToken.StartObject or JsonToken.StartArray)
            {
                NextToken(reader);
            }
        }
    

        /// <summary>
        /// Nullable types are judged by their underlying type, so int? counts as primitive. Because
        /// Type.GetTypeCode reports an enum by its underlying integer code, enums also count as
        /// primitive and are written without a "$type" wrapper.
        /// </summary>
        private static bool IsJsonPrimitiveType(Type type)
        {
            if (type.IsNullableType())
            {
                type = Nullable.GetUnderlyingType(type);
            }

            return type == typeof(DateTimeOffset)
                || type == typeof(byte[])
                || type == typeof(Uri)
                || type == typeof(Guid)
                || IsJsonPrimitiveTypeCode(Type.GetTypeCode(type));
        }

        /// <summary>
        /// DBNull and Char count as primitive along with the numeric, Boolean, DateTime and String
        /// codes. Object and Empty do not.
        /// </summary>
        private static bool IsJsonPrimitiveTypeCode(TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.DBNull:
                case TypeCode.Boolean:
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                case TypeCode.DateTime:
                case TypeCode.String:
                    return true;
                default:
                    return false;
            }
        }
    }
}
