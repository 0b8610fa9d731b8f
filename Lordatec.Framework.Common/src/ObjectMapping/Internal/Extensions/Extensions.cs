/*
 * Small immutable holders: Selection pairs an operation with the exactness tag that
 * MapperRepository groups and ranks on, and MappingOperation bundles a convert function with a
 * populate function.
 */
using System.Linq.Expressions;
using Lordatec.Framework.Common.Collections;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;

[Immutable]
public sealed class Selection<TOperation>
{
    public Selection(TOperation operation, ExactTypesUsed exactTypesUsed)
    {
        Operation = operation;
        ExactTypesUsed = exactTypesUsed;
    }

    public ExactTypesUsed ExactTypesUsed { get; }

    public TOperation Operation { get; }
}

[Immutable]
public sealed class MappingOperation
{
    public MappingOperation(PopulateFunc populateFunc, ConvertFunc convertFunc)
    {
        PopulateFunc = populateFunc;
        ConvertFunc = convertFunc;
    }

    public ConvertFunc ConvertFunc { get; }
    public PopulateFunc PopulateFunc { get; }
}
