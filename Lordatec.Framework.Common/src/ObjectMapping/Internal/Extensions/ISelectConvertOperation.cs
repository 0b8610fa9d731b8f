/*
 * Picks a conversion operation for a source and target type pair and wraps it in a Selection.
 */
using System;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions
{
    public interface ISelectConvertOperation : ISelectMappingOperation
    {
        Selection<ConvertOperation> Select(Type sourceType, Type targetType);
    }
}
