using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using Castle.DynamicProxy;
using Lordatec.Framework.Common.Logging;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.DataMapping;

/// <summary>
/// <see cref="IInterceptor" /> implementation which fills a schemaless <see cref="IData" /> object with the contents of a given .net object.
/// Uses system-reflection to implement reading and writing into the <see cref="IData" /> object.
/// </summary>
public class DataInterceptor : IInterceptor
{
	#region Static

	#region Fields and Properties
	private ILogger? _logger;

	private readonly Dictionary<string, PropertyInfo> _properties;
	private readonly Type? _targetType;
	#endregion
	#region Constructor

	public static object CreateInterfaceProxyForData(IData data, Type proxyType)
	{
		var interceptor = new DataInterceptor(data, proxyType);
		// The proxy also implements IRevealData so callers can get the wrapped data back;
		// Intercept answers RevealData before any property handling.
		return DynamicProxy.Generator.CreateInterfaceProxyWithoutTarget(proxyType, [typeof(IRevealData), ], interceptor);
	}

	#endregion

	#endregion

	#region Concrete DataProperties
	#region definition of ProxySequence
	/// <summary>
	/// Keeps the proxied elements and the underlying data list in step: every element added or
	/// cleared here is mirrored into the list.
	/// </summary>
	private class ProxySequence<T> : Sequence<T>
	{
		public ProxySequence(IDataList dataList, DataInterceptor interceptor)
		{
			_dataList = dataList;
			_interceptor = interceptor;
			// Existing items are wrapped once at construction, so later changes made directly to
			// the data list are not seen by this sequence.
			foreach (var data in dataList)
				Elements.Add((T)_interceptor.CreateProxy(data, typeof(T)));
		}

		private readonly DataInterceptor _interceptor;
		private readonly IDataList _dataList;

		public override void Clear()
		{
			base.Clear();
			_dataList.Clear();
		}

		protected override T CreateElement()
		{
			// Element types that are themselves enumerable get a list node, all others a
			// dictionary node, matching how GetPropertyValue reads them back.
			var newData = CreateDataItem();
			_dataList.Add(newData);
			return (T)_interceptor.CreateProxy(newData, typeof(T));
		}
		private static IData CreateDataItem()
		{
			IData result = typeof(IEnumerable).IsAssignableFrom(typeof(T))
				? new DataList()
				: new DataDictionary();
			return result;
		}
	}
	#endregion
	#endregion
	#region Construction, Caching

	/// <summary>
	/// Creates a <see cref="DataInterceptor" /> which is intended for writing into the given data object.
	/// </summary>
	/// <param name="data"></param>
	/// <param name="targetType">The interface, which can be used by the proxy (typically it implements it).</param>
	public DataInterceptor(IData data, Type targetType)
	{
		Check.ArgumentNotNull(data);
		Check.ArgumentNotNull(targetType);
		Check.Argument(targetType.IsInterface, $"{nameof(targetType)} must be an interface");

		Data = data;
		_targetType = targetType;

		// ToDictionary throws on duplicate names, so an interface that inherits two properties
		// with the same name cannot be proxied.
		_properties = targetType
			.GetInterfaceProperties()
			.ToDictionary(
				pi => pi.Name,
				pi => pi);
	}

	/// <summary>
	/// Creates a <see cref="DataInterceptor" /> which is intended for writing into the given data object.
	/// </summary>
	/// <param name="data"></param>
	/// <param name="properties">The properties, which can be used by the proxy.</param>
	public DataInterceptor(IData data, IEnumerable<PropertyInfo> properties)
	{
		Check.ArgumentNotNull(data);
		Check.ArgumentNotNull(properties);

		Data = data;
		_properties = properties.ToDictionary(
			pi => pi.Name,
			pi => pi);
	}
	#endregion

	#region Intercept

	/// <summary>
	/// Get the wrapped data .
	/// </summary>
	protected IData Data { get; }

	/// <summary>
	/// Gets the logger.
	/// </summary>
	protected ILogger Log
	{
		get
		{
			// This variable should never be null, but sometimes the logger could get replaced.
			// We want absolute sure not to have a null logger. Therefore we drop a few nanoseconds
			return _logger ??= LoggerFactory.Log4(GetType());
		}
	}

	void IInterceptor.Intercept(IInvocation invocation)
	{
		var methodName = invocation.Method.Name;

		if (invocation.Method.DeclaringType == typeof(IRevealData) &&
			methodName == nameof(IRevealData.RevealData))
		{
			invocation.ReturnValue = Data;
			return;
		}

		// Only set by the interface constructor; with the property-list constructor every get and
		// set is mapped by name alone.
		if (_targetType != null)
		{
			// only get and set of the know type are allowed
			if ((invocation.Method.DeclaringType == null) ||
				!invocation.Method.DeclaringType.IsAssignableFrom(_targetType))
			{
				// There is no target object behind the proxy, and execution falls through to the
				// get_ and set_ handling afterwards.
				invocation.Proceed();
			}
		}

		if (methodName.StartsWith("set_"))
		{
			var propertyName = methodName["set_".Length..];
			var propertyInfo = GetPropertyInfo(propertyName);
			// Setters not in the property map are ignored silently, unlike getters, which fall
			// through to Proceed.
			if (propertyInfo == null) // concrete method of target interface was called
				return;

			// The value is the only argument for a plain setter; indexed setters would carry extra
			// arguments and are rejected here.
			Check.State(invocation.Arguments.Length == 1, "DataInterceptor does not support indexers");

			SetPropertyValue(propertyInfo, invocation.Arguments);
		}
		else if (methodName.StartsWith("get_"))
		{
			var propertyName = methodName["get_".Length..];
			var propertyInfo = GetPropertyInfo(propertyName);
			if (propertyInfo != null)
			{
				invocation.ReturnValue = GetPropertyValue(propertyInfo, invocation.Arguments);
			}
			else
				invocation.Proceed();
		}
	}

	/// <summary>
	/// This method sets the data at path with <see cref="SetPropertyValue" />. It is called from within a generated
	/// proxy which implements a interface.
	/// </summary>
	/// <param name="propertyInfo">The invoked property of the interface.</param>
	/// <param name="arguments">Index arguments of the set call, <c>null</c> if there are no indexer parameters.</param>
	public virtual void SetPropertyValue(PropertyInfo propertyInfo, params object?[] arguments)
	{
		// The setter value comes first in the arguments, so index arguments start at position one.
		var dataPath = GetDataPath(propertyInfo, arguments.Skip(1).ToArray());
		var value = arguments[0];
		// Null is stored as null rather than converted, so reading it back yields the property
		// type's default value.
		if (value == null)
		{
			Data.SetData(dataPath, null);
			return;
		}

		var data = value.ConvertTo<IData>();
		Data.SetData(dataPath, data);
	}

	/// <summary>
	/// This method gets the value at path with <see cref="GetPropertyValue" />. It is called from within a generated
	/// proxy which implements a interface.
	/// </summary>
	/// <param name="propertyInfo">The invoked property of the interface.</param>
	/// <param name="arguments">Index arguments of the get call, <c>null</c> if there are no indexer parameters.</param>
	public virtual object? GetPropertyValue(PropertyInfo propertyInfo, params object?[] arguments)
	{
		var propertyType = propertyInfo.PropertyType;

		// Any failure while reading, including a type mismatch in the stored data, is logged and
		// turned into the default value instead of being thrown.
		try
		{
			var dataPath = GetDataPath(propertyInfo, arguments);
			if (IsSequence(propertyType, out var elementType))
			{
				return GetProxyList(dataPath, elementType);
			}

			// Nested ITypedDataAccess interfaces are created on first read, so a getter can add an
			// empty dictionary node to the data.
			if (propertyType.IsInterface && typeof(ITypedDataAccess).IsAssignableFrom(propertyType))
			{
				// return a proxy wrapped around an intermediate data dictionary
				return GetOrCreateProxy(dataPath, propertyInfo.PropertyType);
			}

			var data = Data.GetData(dataPath);
			return data == null ? propertyType.GetDefaultValue() : data.ConvertTo(propertyType);
		}
		catch (Exception ex)
		{
			Log.WarnFormat(ex, "Exception occurred while getting property {0}.", propertyInfo.Name);
			return propertyType.GetDefaultValue();
		}
	}

	/// <summary>
	/// Gets the declared proxy type for the <see cref="Sequence{T}" />.
	/// </summary>
	/// <param name="dataPath">The data path.</param>
	/// <param name="elementType">The type of the elements (T).</param>
	protected object GetProxyList(string dataPath, Type elementType)
	{
		// A missing list is created and stored on read, so reading a sequence property changes the
		// underlying data.
		var dataList = Data.GetData(dataPath);
		if (dataList == null)
		{
			dataList = new DataList();
			Data.SetData(dataPath, dataList);
		}
		else
			Check.State(dataList is IDataList,
				"Cannot map IData of type {0} at path {1} to type {2}: expected an instance of type {3}",
				dataList.GetType().FullName, dataPath, elementType.FullName, typeof(IDataList).FullName);

		// The generic ProxySequence is built by reflection because the element type is only known
		// at run time.
		return Activator.CreateInstance(typeof(ProxySequence<>).MakeGenericType(elementType), dataList, this);
	}

	/// <summary>
	/// Creates the proxy.
	/// </summary>
	/// <param name="data">The data.</param>
	/// <param name="propertyType">Type of the property.</param>
	protected virtual object? CreateProxy(IData data, Type propertyType)
	{
		return CreateInterfaceProxyForData(data, propertyType);
	}

	protected object GetOrCreateProxy(string dataPath, Type propertyType)
	{
		var data = Data.GetData(dataPath);
		if (data == null)
		{
			data = new DataDictionary();
			Data.SetData(dataPath, data);
		}

		var result = CreateProxy(data, propertyType);
		// CreateProxy is virtual and nullable, so an override could return null despite the
		// suppression.
		return result!; // suppress null warning, because NullIfNull
	}

	/// <summary>
	/// Determines whether the specified type is <see cref="Sequence{T}" /> and outputs the value type.
	/// </summary>
	/// <returns><c>true</c> if it's <see cref="Sequence{T}" />; otherwise <c>false</c>.</returns>
	protected static bool IsSequence(Type type, [NotNullWhen(true)] out Type? elementType)
	{
		elementType = null;
		if (!type.IsGenericType)
			return false;
		// Rejects generic types with two or more type arguments before index 0 is read; the
		// definition check then decides.
		if (type.GetGenericArguments().Length >= 2)
			return false;
		elementType = type.GetGenericArguments()[0];
		return type.GetGenericTypeDefinition() == typeof(Sequence<>);
	}

	#endregion

	#region Property Helpers
	private PropertyInfo? GetPropertyInfo(string propertyName)
	{
		_properties.TryGetValue(propertyName, out var propertyInfo);
		return propertyInfo;
	}
	#endregion

	#region DataPath creation
	/// <summary>
	/// Produces the data path used by the interceptor to map .net objects based on
	/// <see cref="IDataAccess" />.-subtypes to <see cref="DataDictionary" /> structures.
	/// </summary>
	public static string GetDataPath(PropertyInfo propertyInfo, object?[] arguments)
	{
		Check.ArgumentNotNull(propertyInfo);
		Check.ArgumentNotNull(arguments);

		// Without index arguments the path is just the property name; for example a plain property
		// Speed maps to path Speed.
		if (arguments.Length == 0)
			return propertyInfo.Name;

		var dataPath = new DataPath();
		// Each index adds one child level in order; integral indices become list positions and
		// strings become dictionary keys.
		foreach (var index in arguments)
		{
			Check.State(index != null,
				"Cannot create DataPath because getter of property {0} was invoked with null argument",
				propertyInfo.Name);

			var indexType = index!.GetType();
			if (indexType.IsIntegralType())
			{
				// Convert.ToInt32 throws OverflowException for a long or unsigned value outside
				// the int range.
				dataPath = dataPath.GetPathForChild(Convert.ToInt32(index));
			}
			else if (index is string key)
			{
				dataPath = dataPath.GetPathForChild(key);
			}
			else
			{
				throw new InvalidOperationException("Cannot create DataPath for property " + propertyInfo.Name +
													" because it has an unsupported index argument type " +
													indexType.FullName);
			}
		}

		return dataPath.PathString;
	}
	#endregion

}
