/*
 * Holds a single object value whose equality and hash code depend only on that value.
 */
namespace Lordatec.Framework;

public class DataValue : AbstractData, IDataValue
{
    private object? _value;

    public DataValue()
    {
    }

    public DataValue(object? value)
    {
        this._value = value;
    }

    public virtual object? Value {
        get => this._value;
        set => this._value = value;
    }

    public override bool Equals(object? obj)
    {
        // Any IDataValue compares equal when both values are null or when this value's Equals
        // accepts the other; the type of the holder itself is ignored.
        if (obj is not IDataValue otherField)
        {
            return false;
        }

        object? thisValue = this.Value;
        object? otherValue = otherField.Value;

        if (thisValue == null)
        {
            return otherValue == null;
        }

        if (otherValue == null)
        {
            return false;
        }

        if (thisValue.Equals(otherValue))
        {
            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return this.Value?.GetHashCode() ?? 0;
    }
}
