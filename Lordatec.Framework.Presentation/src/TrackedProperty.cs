using System.Reflection;

namespace Lordatec.Framework.Presentation
{
  /// <summary>
  /// A tracked property's definition and value.
  /// </summary>
  public sealed class TrackedProperty
  {
    /// <summary>
    /// Getter and setter are closures over either the owning object or a value dictionary.
    /// </summary>
    private readonly Func<object?> _getter;
    private readonly Action<object?>? _setter;
    private readonly bool _isValueType;

    private TrackedProperty(string name, Type propertyType, Func<object?> getter, Action<object?>? setter)
    {
      Check.ArgumentNotNullOrEmpty(name, nameof(name));
      Check.ArgumentNotNull(propertyType, nameof(propertyType));
      Check.ArgumentNotNull(getter, nameof(getter));

      Name = name;
      // Chosen once from the declared property type; it decides between value equality and
      // reference equality.
      _isValueType = IsValueType(propertyType);

      _getter = getter;
      _setter = setter;
    }

    /// <summary>
    /// Creates a new instance of the <see cref="TrackedProperty"/> class from a <see cref="PropertyInfo"/> via reflection.
    /// </summary>
    /// <param name="trackedObject">Owner object by which the tracked property was obtained</param>
    /// <param name="propertyInfo"><see cref="PropertyInfo"/> holding the initial value</param>
    /// <returns>The new instance</returns>
    public static TrackedProperty Create(object trackedObject, PropertyInfo propertyInfo)
    {
      Check.ArgumentNotNull(trackedObject, nameof(trackedObject));
      Check.ArgumentNotNull(propertyInfo, nameof(propertyInfo));

      // The getter is bound to the given object, so the tracked property reads that instance live.
      var staticGetter = propertyInfo.GetGetterFunc();

      // Not all properties have a setter.
      var staticSetter = propertyInfo.GetSetMethod() != null ? propertyInfo.GetSetterAction() : null;

      // A property without a public setter becomes a read-only tracked property whose CurrentValue
      // setter fails.
      return new(
        propertyInfo.Name,
        propertyInfo.PropertyType,
        getter: () => staticGetter(trackedObject),
        setter: staticSetter != null ? v => staticSetter(trackedObject, v) : null);
    }

    /// <summary>
    /// Creates a new instance of the <see cref="TrackedProperty"/> class from a dictionary.
    /// </summary>
    /// <param name="propertyValues">The dictionary holding the value</param>
    /// <param name="propertyInfo">Type and existence of the value</param>
    /// <returns>The new instance</returns>
    public static TrackedProperty Create(IDictionary<string, object?> propertyValues, PropertyInfo propertyInfo)
    {
      Check.ArgumentNotNull(propertyInfo, nameof(propertyInfo));
      Check.ArgumentNotNull(propertyValues, nameof(propertyValues));

      // A missing key reads as the default value, which is null; every write stores under the
      // property name.
      return new(
        propertyInfo.Name,
        propertyInfo.PropertyType,
        getter: () => propertyValues.GetValueOrDefault(propertyInfo.Name),
        setter: val => propertyValues[propertyInfo.Name] = val);
    }

    /// <summary>
    /// Captures the tracked value as orignal value.
    /// </summary>
    public void Capture()
    {
      // Reads the current value; until Capture or SetOriginalValue is called, OriginalValue is
      // null.
      OriginalValue = _getter();
    }

    /// <summary>
    /// Property name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The captured original value.
    /// </summary>
    public object? OriginalValue { get; private set; }

    /// <summary>
    /// The current value.
    /// </summary>
    public object? CurrentValue
    {
      get => _getter();
      set
      {
        // A property without a setter cannot be written, including by ResetToOriginalValue.
        Check.State(_setter is not null, "Cannot reset read-only property to its original value");
        _setter.Invoke(value);
      }
    }

    /// <summary>
    /// Properties that are backed by getters only can not be written and will always return their initial value.
    /// </summary>
    public bool IsWritable => _setter is not null;

    /// <summary>
    /// Flag that this property is marked as changed.
    /// </summary>
    public bool MarkedAsChanged { get; set; }

    /// <summary>
    /// Tries to set the <see cref="OriginalValue"/> with the current value.
    /// </summary>
    /// <returns>True if the value was changed.</returns>
    public bool TryRefreshOriginal()
    {
      var currentValue = CurrentValue;
      // Returns false when the value is unchanged, so callers can tell whether the baseline moved.
      if (IsOriginalValue(currentValue)) return false;

      OriginalValue = currentValue;
      return true;
    }

    /// <summary>
    /// Checks if the current value is changed from the <see cref="OriginalValue"/>
    /// </summary>
    /// <returns>True if changed.</returns>
    public bool HasChanged()
    {
      var currentValue = CurrentValue;
      return !IsOriginalValue(currentValue);
    }

    /// <summary>
    /// Replaces the original with a new value.
    /// </summary>
    public void SetOriginalValue(object? value)
    {
      OriginalValue = value;
    }

    /// <summary>
    /// Replaces the current value with the original value.
    /// </summary>
    public void ResetToOriginalValue()
    {
      CurrentValue = OriginalValue;
    }

    private bool IsOriginalValue(object? currentValue)
    {
      // Value types, strings and Uri compare with Equals; other types compare by reference, so an
      // equal but distinct copy counts as changed.
      if (_isValueType)
      {
        if (Equals(currentValue, OriginalValue))
          return true;
      }
      else if (currentValue == OriginalValue)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Whether a property type is a value type, including <see cref="string"/> and <see cref="Uri"/>.
    /// </summary>
    private static bool IsValueType(Type propertyType)
    {
      return propertyType.IsValueType ||
             propertyType == typeof(string) ||
             propertyType == typeof(Uri);
    }
  }
}
