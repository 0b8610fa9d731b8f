namespace Lordatec.Framework.Presentation
{
  /// <summary>
  /// Describes changes made to a property.
  /// </summary>
  [Immutable]
  public sealed class PropertyChange
  {
    /// <summary>
    /// Initializes a new instance of <see cref="PropertyChange"/>.
    /// </summary>
    public PropertyChange(string name, object? oldValue, object? newValue)
    {
      // No argument checks; a null name is stored as it is.
      Name = name;
      OldValue = oldValue;
      NewValue = newValue;
    }

    /// <summary>
    /// The new value this property has after the change.
    /// </summary>
    public object? NewValue { get; }

    /// <summary>
    /// The value this property had before the change.
    /// </summary>
    public object? OldValue { get; }

    /// <summary>
    /// Name of the changed property.
    /// </summary>
    public string Name { get; }
  }
}
