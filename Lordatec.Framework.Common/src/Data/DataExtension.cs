using Lordatec.Framework.Common.ObjectMapping;
using Lordatec.Framework.DataSchema;

namespace Lordatec.Framework.Common.Data;

/// <summary>
/// Defines various common extension methods for the <see cref="IData"/>.
/// </summary>
public static class DataExtension
{
	/// <summary>
	/// Converts the given <paramref name="instance"/> to <see cref="IData"/>. Null is also valid and can be returned. If the
	/// value types match it will not be converted.
	/// </summary>
	/// <param name="instance">
	/// The .NET instance to convert.
	/// </param>
	/// <param name="schema">
	/// The schema defining the kind of instance and therefore the kind the <see cref="IData"/> shall be.
	/// </param>
	/// <param name="mappingOptions">
	/// Optional custom options for any value mapping.
	/// </param>
	/// <returns>
	/// Instance of <see cref="IData"/> which could be null or empty.
	/// </returns>
	public static IData? ConvertToData(this object? instance, IDataSchema? schema, MappingOptions? mappingOptions = null)
	{
		// A null instance or a missing schema falls back to the plain mapper. When only the schema
		// is missing, any custom mapping options are not applied.
		if (instance is null || schema is null)
		{
			return Map.ConvertTo<IData>(instance);
		}

		if (schema is not IDataValueSchema valueSchema)
		{
			return Map.ConvertTo<IData>(instance, mappingOptions);
		}

		var dataType = valueSchema.GetDataType();
		if (dataType is null)
		{
			return Map.ConvertTo<IData>(instance, mappingOptions);
		}

		Check.State(dataType.ValueType is not null, "dataType.ValueType != null");

		// The value is converted only when its runtime type differs from the schema's value type.
		// A matching instance is wrapped without conversion.
		if (dataType.ValueType != instance.GetType())
		{
			instance = instance.ConvertTo(dataType.ValueType, mappingOptions);
		}

		return new DataValue(instance);
	}

	/// <summary>
	/// Gets the object instance of an IData.
	/// </summary>
	/// <param name="data">
	/// The data to get the object value instance from.
	/// </param>
	/// <returns>
	/// The object value instance.
	/// </returns>
	public static Object AsObject(this IData data)
	{
		Check.ArgumentNotNull(data, nameof(data));

		if (data is IDataDictionary dataDictionary)
		{
			// The conversion is recursive, so nested dictionaries and lists become plain
			// Dictionary and List objects all the way down.
			return new Dictionary<string, Object>(dataDictionary.ToDictionary(pair => pair.Key, pair => pair.Value?.AsObject()!));
		}

		if (data is IDataList dataList)
		{
			return new List<Object>(dataList.Select(AsObject));
		}

		Check.State(data is IDataValue, "data is IDataValue");
		return ((IDataValue)data).Value!;
	}

	/// <summary>
	/// Gets a value from the sub object of this data value specified by the given <paramref name="path" />.
	/// </summary>
	/// <typeparam name="TValue">
	/// The type of the target property value.
	/// </typeparam>
	/// <param name="dataRoot">
	/// The root of the data.
	/// </param>
	/// <param name="path">
	/// The path to the target property.
	/// </param>
	/// <returns>
	/// The value of the target property.
	/// </returns>
	public static TValue? Get<TValue>(this IData dataRoot, string path) => dataRoot.GetValueByPath<TValue>(new DataPath(path));

	/// <summary>
	/// Gets a value from the sub object of this data value specified by the given <paramref name="path" />.
	/// </summary>
	/// <typeparam name="TValue">
	/// The type of the target property value.
	/// </typeparam>
	/// <param name="dataRoot">
	/// The root of the data.
	/// </param>
	/// <param name="path">
	/// The path to the target property.
	/// </param>
	/// <returns>
	/// The value of the target property.
	/// </returns>
	public static TValue? Get<TValue>(this IData dataRoot, DataPath path)
	{
		var dataValue = dataRoot.GetData(path) as IDataValue;
		Check.State(dataValue != null, "No IDataValue found for " + path.PathString);
		// A stored null returns default(TValue) instead of being passed to the converter.
		return dataValue.Value == null ? default(TValue) : dataValue.Value.ConvertTo<TValue>();
	}

	/// <summary>
	/// Gets a value from the sub object of this data value specified by the given <paramref name="path" />.
	/// </summary>
	/// <typeparam name="TValue">
	/// The type of the target property value.
	/// </typeparam>
	/// <param name="dataRoot">
	/// The root of the data.
	/// </param>
	/// <param name="path">
	/// The path to the target property.
	/// </param>
	/// <param name="defaultValue">
	/// The default value.
	/// </param>
	/// <returns>
	/// The value of the target property.
	/// </returns>
	public static TValue? Get<TValue>(this IData dataRoot, string path, TValue? defaultValue) => dataRoot.Get(new DataPath(path), defaultValue);

	/// <summary>
	/// Gets a value from the sub object of this data value specified by the given <paramref name="path" />.
	/// </summary>
	/// <typeparam name="TValue">
	/// The type of the target property value.
	/// </typeparam>
	/// <param name="dataRoot">
	/// The root of the data.
	/// </param>
	/// <param name="path">
	/// The path to the target property.
	/// </param>
	/// <param name="defaultValue">
	/// The default value.
	/// </param>
	/// <returns>
	/// The value of the target property.
	/// </returns>
	public static TValue? Get<TValue>(this IData dataRoot, DataPath path, TValue? defaultValue)
	{
		var data = dataRoot.GetData(path);
		// A missing path or non-value data, such as a dictionary or list, returns defaultValue. A
		// value that is present but null is still passed to ConvertTo.
		if (data is not IDataValue dataValue)
		{
			return defaultValue;
		}

		return dataValue.Value.ConvertTo<TValue>();
	}

	/// <summary>
	/// Gets a value of the <see cref="IData"/> specified by the given <paramref name="path"/>.
	/// </summary>
	/// <typeparam name="TValue">
	/// The type of the target property value.
	/// </typeparam>
	/// <param name="dataRoot">
	/// The root of the data.
	/// </param>
	/// <param name="path">
	/// The path to the target property.
	/// </param>
	/// <returns>
	/// The value of the target property.
	/// </returns>
	public static TValue? GetValueByPath<TValue>(this IData dataRoot, DataPath path)
	{
		var data = dataRoot.GetData(path);
		Check.State(data is not null, "No IDataValue found for " + path.PathString);
		// Unlike Get, this converts the whole IData found at the path, so it also works for
		// dictionaries and lists.
		return data.ConvertTo<TValue>();
	}

	/// <summary>
	/// Gets a value of the <see cref="IData"/> specified by the given <paramref name="path"/>.
	/// </summary>
	/// <typeparam name="TValue">
	/// The type of the target property value.
	/// </typeparam>
	/// <param name="dataRoot">
	/// The root of the data.
	/// </param>
	/// <param name="path">
	/// The path to the target property.
	/// </param>
	/// <returns>
	/// The value of the target property.
	/// </returns>
	public static TValue? GetValueByPath<TValue>(this IData dataRoot, string path)
	{
		var data = dataRoot.GetData(path);
		Check.State(data is not null, "No IDataValue found for " + path);
		return data.ConvertTo<TValue>();
	}
}
