/*
 * Stores mapping operations in a two-level table keyed by source type, then target type, and hands
 * them out as convert or populate operations. Both Select methods take source keys assignable from
 * the requested source type, flatten their target entries in comparer order, and return the first
 * entry that fits, or null if none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

public class AnonymousSelector : ISelectConvertOperation, ISelectMappingOperation, ISelectPopulateOperation
{

    /// <summary>
    /// Both levels are sorted by the same comparer, so that comparer decides which entry Select
    /// reaches first.
    /// </summary>
    private readonly SortedList<Type, SortedList<Type, MappingOperation>> _mappings = new(new CompareTypesByInheritanceHierarchy());

    internal void AddMapping<TFrom, TTo>(MappingOperation mapping)
    {
        if (!_mappings.TryGetValue(typeof(TFrom), out SortedList<Type, MappingOperation> From))
        {
            From = new SortedList<Type, MappingOperation>(new CompareTypesByInheritanceHierarchy());
            _mappings.Add(typeof(TFrom), From);
        }
        // SortedList.Add throws when the same target type is registered twice under one source.
        From.Add(typeof(TTo), mapping);
    }
    internal void AddMapping(Type from, Type to, MappingOperation mapping)
    {
        if (!_mappings.TryGetValue(from, out SortedList<Type, MappingOperation> From))
        {
            From = new SortedList<Type, MappingOperation>(new CompareTypesByInheritanceHierarchy());
            _mappings.Add(from, From);
        }
        From.Add(to, mapping);
    }

    Selection<ConvertOperation> ISelectConvertOperation.Select(Type sourceType, Type targetType)
    {
        KeyValuePair<Type, MappingOperation>? mapping = _mappings
             .Where((KeyValuePair<Type, SortedList<Type, MappingOperation>> kvp) => kvp.Key.IsAssignableFrom(sourceType))
             .SelectMany((KeyValuePair<Type, SortedList<Type, MappingOperation>> kvp) => kvp.Value)
             .Cast<KeyValuePair<Type, MappingOperation>?>()
             .FirstOrDefault((KeyValuePair<Type, MappingOperation>? kvp) => targetType.IsAssignableFrom(kvp.Value.Key));
        if (!mapping.HasValue)
            return null;

        ConvertFunc mappingFunc = mapping.Value.Value.ConvertFunc;
        return new Selection<ConvertOperation>(new ConvertOperation(o => mappingFunc.Invoke(o)), ExactTypesUsed.SourceAndTarget);
    }

    Selection<PopulateOperation> ISelectPopulateOperation.Select(Type sourceType, Type targetType)
    {
        KeyValuePair<Type, MappingOperation>? mapping = _mappings
            .Where(kvp => kvp.Key.IsAssignableFrom(sourceType))
            .SelectMany(kvp => kvp.Value)
            .Cast<KeyValuePair<Type, MappingOperation>?>()
            .FirstOrDefault(kvp => kvp.Value.Key.IsAssignableFrom(targetType));
        if (!mapping.HasValue)
            return null;

        PopulateFunc mappingFunc = mapping.Value.Value.PopulateFunc;
        return new Selection<PopulateOperation>(new PopulateOperation((s, t) => mappingFunc(s, t)), ExactTypesUsed.SourceAndTarget);
    }

    /// <summary>
    /// After this, every Select call returns null until new mappings are added.
    /// </summary>
    public void Clear() => _mappings.Clear();

}
