/*
 * Describes the value type TValue and exposes a single IsOfTypeAttribute rule listing TValue plus
 * any extra types passed to the constructor.
 */
using System;
using System.Collections.Generic;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.DataSchema;

public class DataType<TValue> : IDataType
{
    private readonly IsOfTypeAttribute _typeRule;

    public DataType()
    {
        _typeRule = new IsOfTypeAttribute([typeof(TValue)]);
    }

    public DataType(params Type[] additionalValueTypes)
    {
        Check.ArgumentNotNull(additionalValueTypes, nameof(additionalValueTypes));

        // TValue always comes first; e.g. DataType<int>(typeof(long)) lists int, then long.
        _typeRule = new IsOfTypeAttribute([typeof(TValue), .. additionalValueTypes]);
    }

    public Type ValueType => typeof(TValue);

    public IEnumerable<IValidationRule> ValidationRules => _typeRule.AsIEnumerable();
}
