/*
 * Picks a populate operation for a source and target type pair and wraps it in a Selection.
 */
using System;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions
{
    public interface ISelectPopulateOperation : ISelectMappingOperation
    {
        Selection<PopulateOperation> Select(Type sourceType, Type targetType);
    }
}
