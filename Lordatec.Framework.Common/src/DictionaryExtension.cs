/*
 * Extension helpers for reading and filling dictionaries: fetch-or-create with a factory or a
 * default value, insert-or-replace, lookup with a default, and a reverse lookup from value to key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lordatec.Framework.Common
{
    public static class DictionaryExtension
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> valueFactory)
            where TKey : notnull
        {
            Check.ArgumentNotNull(dictionary, nameof(dictionary));
            Check.ArgumentNotNull(valueFactory, nameof(valueFactory));

            // The factory runs only on a miss; if it throws, nothing is added.
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = valueFactory(key);
                // The key was just found missing, so Add meets a duplicate only if the factory
                // itself inserted that key.
                dictionary.Add(key, value);
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TValue GetOrAddDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
            where TKey : notnull

        {
            Check.ArgumentNotNull(dictionary, nameof(dictionary));

            if (!dictionary.TryGetValue(key, out var value))
            {

                // For reference types this stores null, for numbers zero, so later reads hit the
                // stored default.
                value = default!;
                dictionary.Add(key, value);
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Obsolete("Use dictionary indexer instead, as it adds if the key is not present")]
        public static void SetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
            where TKey : notnull
        {
            Check.ArgumentNotNull(dictionary, nameof(dictionary));

            // Two lookups on an existing key: ContainsKey, then the indexer setter.
            if (dictionary.ContainsKey(key))
                dictionary[key] = value;
            else
                dictionary.Add(key, value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TValue? GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            where TKey : notnull

        {
            Check.ArgumentNotNull(dictionary, nameof(dictionary));

            // A missing key and a key mapped to default both return default, so callers cannot
            // tell them apart.
            return !dictionary.TryGetValue(key, out TValue? value) ? default! : value;
        }

        /// <summary>
        /// Returns a key by a specified value if value is present.
        /// Warning! time for access is O(n)
        /// </summary>
        public static bool TryGetKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TValue value, [NotNullWhen(true)] out TKey key)
            where TKey : notnull
        {
            Check.ArgumentNotNull(dictionary, nameof(dictionary));

            // Linear scan in enumeration order: with duplicate values, the first pair met wins.
            foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
            {
                // object.Equals handles null on either side, so a null value can be searched for.
                if (object.Equals(kvp.Value, value))
                {
                    key = kvp.Key;
                    return true;
                }
            }

            key = default!;
            return false;
        }
    }
}
