/*
 * Resolves and caches the convert, populate and proxy operations for a pair of source and target
 * types by asking the injected selectors. The constructor splits the selectors by interface. Each
 * public getter looks up a two-level cache keyed by source type, then target type, and runs the
 * matching Build method only when the pair is not found. Conversion prefers a selection that used
 * both types exactly, then one that used a single exact type, then a fallback, and rejects ties.
 * Populate returns every selection at the best level found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.Collections;
using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default;

public class MapperRepository
{
    private readonly ISelectConvertOperation[] _conversionSelectors;
    private readonly Cache<Type, Cache<Type, ConvertOperation>> _conversionCache = new Cache<Type, Cache<Type, ConvertOperation>>();
    private readonly Cache<Type, Cache<Type, IList<PopulateOperation>>> _populateCache = new Cache<Type, Cache<Type, IList<PopulateOperation>>>();
    private readonly Cache<Type, Cache<Type, ProxyOperation>> _proxyCache = new Cache<Type, Cache<Type, ProxyOperation>>();
    private readonly ISelectProxyOperation[] _proxySelectors;
    private readonly ISelectPopulateOperation[] _populateSelectors;

    /// <summary>
    /// A selector that implements several of the interfaces lands in each matching array.
    /// Enumeration order is kept, and that order decides which proxy selector wins.
    /// </summary>
    public MapperRepository(IEnumerable<ISelectMappingOperation> selectors)
    {
        var selectorList = selectors.ToList();
        _conversionSelectors = selectorList.OfType<ISelectConvertOperation>().ToArray();
        _populateSelectors = selectorList.OfType<ISelectPopulateOperation>().ToArray();
        _proxySelectors = selectorList.OfType<ISelectProxyOperation>().ToArray();
    }

    public ConvertOperation GetConversion(Type from, Type to)
    {
        return _conversionCache
            .GetOrAdd(from, _ => new Cache<Type, ConvertOperation>())
            .GetOrAdd(to, t => BuildConversion(from, t));
    }

    private ConvertOperation BuildConversion(Type from, Type to)
    {
        // Selectors that return null are dropped, and the rest are grouped by which of the two
        // types they matched exactly.
        var selections = _conversionSelectors
            .Select(s => s.Select(from, to))
            .WhereNotNull()
            .ToList()
            .ToLookup(s => s.ExactTypesUsed);

        var exactMatch = selections[ExactTypesUsed.SourceAndTarget].ToList();
        if (exactMatch.Count == 1)
        {
            return exactMatch.First().Operation;
        }

        // This is reached with zero or with at least two exact matches, so the check passes only
        // when there are none.
        Check.State(exactMatch.Count <= 1, $"At least two selectors use source type {from} and target type {to} as exact type!");

        var targetMatch = selections[ExactTypesUsed.Target].ToList();
        var sourceMatch = selections[ExactTypesUsed.Source].ToList();

        if (targetMatch.Count == 1 && sourceMatch.Count == 0)
        {
            return targetMatch.First().Operation;
        }

        if (sourceMatch.Count == 1 && targetMatch.Count == 0)
        {
            return sourceMatch.First().Operation;
        }

        // This passes only when both lists are empty; for example, one target match plus one
        // source match, or two target matches, is rejected.
        Check.State(sourceMatch.Count <= 0 && !(targetMatch.Count > 0), $"At least two selectors use either source type {from} or target type {to} as exact type!");

        var fallback = selections[ExactTypesUsed.None].ToList();
        if (fallback.Count <= 0)
        {
            return null;
        }

        Check.State(fallback.Count <= 1, $"Multiple fallback selectors found for conversion from {from} to {to}");
        return fallback.First().Operation;
    }

    public IList<PopulateOperation> GetPopulateOperations(Type from, Type to)
    {
        Check.State(!to.IsImmutableType(), "Cannot populate something that is immutable!");

        return _populateCache
            .GetOrAdd(from, _ => new Cache<Type, IList<PopulateOperation>>())
            .GetOrAdd(to, t => BuildPopulateOperations(from, t));
    }

    private IList<PopulateOperation> BuildPopulateOperations(Type from, Type to)
    {
        var selections = _populateSelectors
            .Select(s => s.Select(from, to))
            .WhereNotNull()
            .ToList()
            .ToLookup(s => s.ExactTypesUsed);

        // Unlike conversion, ties are allowed here: every selection at the best level is returned,
        // and ObjectMapper runs them in list order.
        if (selections.Contains(ExactTypesUsed.SourceAndTarget))
        {
            return selections[ExactTypesUsed.SourceAndTarget].Select(s => s.Operation).ToList();
        }

        if (selections.Contains(ExactTypesUsed.Source) || selections.Contains(ExactTypesUsed.Target))
        {
            // Target-exact operations come before source-exact ones.
            return selections[ExactTypesUsed.Target].Concat(selections[ExactTypesUsed.Source]).Select(s => s.Operation).ToList();
        }

        if (selections.Contains(ExactTypesUsed.None))
        {
            return selections[ExactTypesUsed.None].Select(s => s.Operation).ToList();
        }

        // An empty list is returned rather than null, so callers can test Count.
        return new List<PopulateOperation>();
    }

    public ProxyOperation GetProxyOperation(Type from, Type to)
    {
        return _proxyCache
            .GetOrAdd(from, _ => new Cache<Type, ProxyOperation>())
            .GetOrAdd(to, t => BuildProxyOperation(from, t));
    }

    private ProxyOperation BuildProxyOperation(Type from, Type to)
    {
        var operations = _proxySelectors
            .Select(s => s.Select(from, to))
            .WhereNotNull()
            .ToList();

        // There is no ranking by exactness: the first selector, in constructor order, that returns
        // non-null wins.
        if (operations.Count > 0)
        {
            return operations.First();
        }

        return null;
    }


    /// <summary>
    /// Each instance locks around its own GetOrAdd, factory included. The outer cache's lock is
    /// released before the inner build runs, so a slow build only blocks lookups for the same
    /// source type.
    /// </summary>
    private sealed class Cache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();
        private readonly object _syncObject = new object();
        public TValue GetOrAdd(TKey key, Func<TKey, TValue> factory)
        {
            lock (_syncObject)
            {
                return _dictionary.GetOrAdd(key, factory);
            }
        }
    }
}
