using System.Linq.Expressions;
using Lordatec.Framework.Common.ObjectMapping;

namespace Lordatec.Framework.Common.Data;

/// <summary>
/// Some supplemental methods for the interface <see cref="IDataDictionary" />.
/// </summary>
public static class DataDictionaryExtension
{
	/// <summary>
	/// Extension to convert any <see cref="IEnumerable{TItem}"/> into an <see cref="IDataDictionary"/>
	/// by calling a key function and a value function for any item of the enumerable.
	/// </summary>
	/// <typeparam name="TItem">
	/// The generic type of any item within the enumerable.
	/// </typeparam>
	/// <param name="enumerable">
	/// The enumerable.
	/// </param>
	/// <param name="keyFunc">
	/// The key function to get any key for any item.
	/// </param>
	/// <param name="valueFunc">
	/// The value function to convert any item into <see cref="IData"/>.
	/// </param>
	/// <returns>
	/// The generated <see cref="IDataDictionary"/>.
	/// </returns>
	public static IDataDictionary ToDataDictionary<TItem>(this IEnumerable<TItem> enumerable, Func<TItem, string> keyFunc, Func<TItem, IData> valueFunc)
	{
		// Keys must be unique. DataDictionary.Add is called once per item, so a duplicate key
		// comes to that call.
		Check.ArgumentNotNull(enumerable, nameof(enumerable));
		Check.ArgumentNotNull(keyFunc, nameof(keyFunc));
		Check.ArgumentNotNull(valueFunc, nameof(valueFunc));

		var dict = new DataDictionary();

		foreach (var item in enumerable)
		{
			dict.Add(keyFunc(item), valueFunc(item));
		}

		return dict;
	}

	/// <summary>
	/// Gets the value of a dictionary's property defined by a property accessor expression.
	/// If no value is defined with the dictionary, the default value for the TValue type will be returned.
	/// </summary>
	/// <typeparam name="TDataDictionary">Generic type of the dictionary instance.</typeparam>
	/// <typeparam name="TValue">Type of the property value.</typeparam>
	/// <param name="dict">The dictionary instance.</param>
	/// <param name="propertyExpression">The property expression.</param>
	/// <returns>
	/// The dictionary property value.
	/// </returns>
	/// <example>
	/// MyDictionary.GetProperty(dict => dict.Value1);
	/// </example>
	public static TValue? GetProperty<TDataDictionary, TValue>(this TDataDictionary dict, Expression<Func<TDataDictionary, TValue>> propertyExpression)
		where TDataDictionary : class, IDataDictionary =>
		dict.GetProperty(propertyExpression, (TValue?)typeof(TValue).GetDefaultValue());

	/// <summary>
	/// Tries the get an optional value of a dictionary's property defined by a property accessor expression.
	/// </summary>
	/// <typeparam name="TDataDictionary">Generic type of the dictionary instance.</typeparam>
	/// <typeparam name="TValue">Type of the property value.</typeparam>
	/// <param name="dict">The dictionary instance.</param>
	/// <param name="propertyExpression">The property expression.</param>
	/// <param name="value">Gets the value of the property if it is set.</param>
	/// <returns>
	/// True if the property is set within the dictionary, otherwise false.
	/// </returns>
	public static bool TryGetProperty<TDataDictionary, TValue>(this TDataDictionary dict, Expression<Func<TDataDictionary, TValue>> propertyExpression, out TValue? value)
		where TDataDictionary : class, IDataDictionary
	{
		Check.ArgumentNotNull(dict, nameof(dict));
		Check.ArgumentNotNull(propertyExpression, nameof(propertyExpression));

		string propertyPath = propertyExpression.GetPropertyPath();
		IData? dataForProperty = dict.GetDataForProperty(propertyPath);
		if (dataForProperty is null)
		{
			// A missing key gives default(TValue) and false. A key that is present returns true,
			// even when its stored data converts to null.
			value = (TValue?)typeof(TValue).GetDefaultValue();
			return false;
		}

		// When TValue is itself an IData type, the stored object is returned as is. Otherwise it
		// goes through Map.ConvertTo.
		value = typeof(IData).IsAssignableFrom(typeof(TValue))
			? (TValue)dataForProperty
			: Map.ConvertTo<TValue>(dataForProperty);
		return true;
	}

	/// <summary>
	/// Gets the value of a dictionary's property defined by a property accessor expression.
	/// If no value is defined with the dictionary, the <paramref name="defaultValue"/> value will be returned.
	/// </summary>
	/// <typeparam name="TDataDictionary">Generic type of the dictionary instance.</typeparam>
	/// <typeparam name="TValue">Type of the property value.</typeparam>
	/// <param name="dict">The dictionary instance.</param>
	/// <param name="propertyExpression">The property expression.</param>
	/// <param name="defaultValue">The default value to return if no property value is defined within the dictionary.</param>
	/// <returns>
	/// The dictionary property value.
	/// </returns>
	/// <example>
	/// MyDictionary.GetProperty(dict => dict.Value1, 15.3);
	/// </example>
	public static TValue? GetProperty<TDataDictionary, TValue>(this TDataDictionary dict, Expression<Func<TDataDictionary, TValue>> propertyExpression, TValue? defaultValue)
		where TDataDictionary : class, IDataDictionary =>
		dict.TryGetProperty(propertyExpression, out TValue? value) ? value : defaultValue;

	/// <summary>
	/// Gets an existing value of a dictionary's property defined by a property accessor expression. If there
	/// is no value defined within the dictionary or the value is defined as null, it will add the result of the
	/// <paramref name="addValueFunc"/> to the dictionary and return this new result value.
	/// </summary>
	/// <typeparam name="TDataDictionary">Generic type of the dictionary instance.</typeparam>
	/// <typeparam name="TValue">Type of the property value.</typeparam>
	/// <param name="dict">The dictionary instance.</param>
	/// <param name="propertyExpression">The property expression.</param>
	/// <param name="addValueFunc">The function to add a value and return it.</param>
	/// <returns>
	/// The dictionary property value.
	/// </returns>
	/// <example>
	/// MyDictionary.GetOrAddProperty(dict => dict.Value1, () => 15.3);
	/// </example>
	public static TValue? GetOrAddProperty<TDataDictionary, TValue>(this TDataDictionary dict, Expression<Func<TDataDictionary, TValue>> propertyExpression, Func<TValue?> addValueFunc)
		where TDataDictionary : class, IDataDictionary
	{
		Check.ArgumentNotNull(dict, nameof(dict));
		Check.ArgumentNotNull(addValueFunc, nameof(addValueFunc));

		// The factory runs only when the key is missing. A key that is present is never
		// overwritten.
		if (dict.TryGetProperty(propertyExpression, out TValue? value) is false)
		{
			value = addValueFunc();
			dict.SetProperty(propertyExpression, value);
		}

		// The value may still be null when the factory returned null.
		return value!;
	}

	/// <summary>
	/// Gets an existing value of a dictionary's property defined by a property accessor expression. If there
	/// is no value defined within the dictionary or the value is defined as null, it will add and return
	/// the <paramref name="addValue"/>.
	/// </summary>
	/// <typeparam name="TDataDictionary">Generic type of the dictionary instance.</typeparam>
	/// <typeparam name="TValue">Type of the property value.</typeparam>
	/// <param name="dict">The dictionary instance.</param>
	/// <param name="propertyExpression">The property expression.</param>
	/// <param name="addValue">The value to add and return.</param>
	/// <returns>
	/// The dictionary property value.
	/// </returns>
	/// <example>
	/// MyDictionary.GetOrAddProperty(dict => dict.Value1, 15.3);
	/// </example>
	public static TValue? GetOrAddProperty<TDataDictionary, TValue>(this TDataDictionary dict, Expression<Func<TDataDictionary, TValue>> propertyExpression, TValue? addValue)
			where TDataDictionary : class, IDataDictionary =>
			dict.GetOrAddProperty(propertyExpression, () => addValue);

	/// <summary>
	/// Sets the value and defines this as <see cref="IData"/> of a dictionary's property defined by a property accessor expression.
	/// </summary>
	/// <typeparam name="TDataDictionary">Generic type of the dictionary instance.</typeparam>
	/// <typeparam name="TValue">Type of the property value.</typeparam>
	/// <param name="dict">The dictionary instance.</param>
	/// <param name="propertyExpression">The property expression.</param>
	/// <param name="value">The value to set.</param>
	/// <example>
	/// MyDictionary.SetProperty(dict => dict.Value1, 15.3);
	/// </example>
	public static void SetProperty<TDataDictionary, TValue>(this TDataDictionary dict, Expression<Func<TDataDictionary, TValue>> propertyExpression, TValue? value)
		where TDataDictionary : class, IDataDictionary
	{
		Check.ArgumentNotNull(dict, nameof(dict));

		string propertyPath = propertyExpression.GetPropertyPath();
		// A value that is already IData is stored by reference without conversion. Every other
		// value, including null, goes through Map.ConvertTo.
		IData data = value as IData ?? Map.ConvertTo<IData>(value);
		dict.SetDataForProperty(propertyPath, data);
	}

	/// <summary>
	/// Subtract the data of the second data dictionary from the first one, including all child dictionaries.
	/// </summary>
	/// <param name="dict1">
	/// The first dictionary.
	/// </param>
	/// <param name="dict2">
	/// The second dictionary.
	/// </param>
	/// <param name="deepCopy">
	/// Flag to deep copy the values if necessary.
	/// </param>
	/// <returns>
	/// The new instance of a data dictionary containing all changes of the first dictionary.
	/// </returns>
	public static IDataDictionary Subtract(this IDataDictionary dict1, IDataDictionary dict2, bool deepCopy = false)
	{
		Check.ArgumentNotNull(dict1, nameof(dict1));
		Check.ArgumentNotNull(dict2, nameof(dict2));

		var changes = new DataDictionary();

		foreach (KeyValuePair<string, IData> item1 in dict1)
		{
			// Keys that exist only in dict2 are ignored. The result holds only entries from dict1
			// that are new or different.
			if (!dict2.TryGetValue(item1.Key, out IData? item2))
			{
				changes.Add(item1.Key, deepCopy ? Map.DeepCopy(item1.Value) : item1.Value);
				continue;
			}

			// When both sides hold nested dictionaries, they are compared recursively. A child
			// dictionary is added only if it has at least one difference, so unchanged subtrees
			// leave no empty entries.
			if (item1.Value is IDataDictionary childDict1 && item2 is IDataDictionary childDict2)
			{
				var childChanges = childDict1.Subtract(childDict2, deepCopy);
				if (childChanges.Count > 0)
				{
					changes.Add(item1.Key, childChanges);
				}
			}
			else if (!item1.Value.Equals(item2))
			{
				changes.Add(item1.Key, deepCopy ? Map.DeepCopy(item1.Value) : item1.Value);
			}
		}

		return changes;
	}

	/// <summary>
	/// Gets the data assigned to property defined within the given data dictionary.
	/// </summary>
	/// <param name="dict">
	/// The dictionary.
	/// </param>
	/// <param name="propertyName">
	/// Name of the property.
	/// </param>
	/// <returns>
	/// The assigned data or null if there is no value assigned.
	/// </returns>
	private static IData? GetDataForProperty(this IDataDictionary dict, string propertyName)
	{
		dict.TryGetValue(propertyName, out IData? data);
		return data;
	}

	/// <summary>
	/// Sets the given value as data object to a property defined within the given data dictionary.
	/// </summary>
	/// <param name="dict">
	/// The dictionary.
	/// </param>
	/// <param name="propertyName">
	/// Name of the property.
	/// </param>
	/// <param name="data">
	/// The data to set.
	/// </param>
	private static void SetDataForProperty(this IDataDictionary dict, string propertyName, IData data)
	{
		// This check lets the method both update and insert. Calling Add on an existing key is
		// avoided this way.
		if (dict.ContainsKey(propertyName))
		{
			dict[propertyName] = data;
		}
		else
		{
			dict.Add(propertyName, data);
		}
	}
}
