/*
 * Contract for a list schema with per-position item schemas, a fallback item schema and count
 * limits.
 */
using System.Collections.Generic;

namespace Lordatec.Framework.DataSchema;

public interface IDataListSchema : IDataSchema
{
    IList<IDataSchema>? Items { get; }

    bool AdditionalItemsAllowed { get; }

    IDataSchema? AdditionalItems { get; }

    int? MinItemCount { get; }

    int? MaxItemCount { get; }

    bool UniqueItems { get; }
}
