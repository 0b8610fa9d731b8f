/*
 * Orders types so that derived types come before the types they inherit from or implement, with
 * null last; the reverse comparer puts base types first.
 */
using System;
using System.Collections.Generic;

namespace Lordatec.Framework.Common
{
    [Immutable]
    public sealed class CompareTypesByInheritanceHierarchy : IComparer<Type>
    {
        private readonly Comparer<int> _defaultComparer = Comparer<int>.Default;

        public int Compare(Type? x, Type? y)
        {
            if (x == y)
                return 0;
            if (x == null)
                return 1;
            if (y == null)
                return -1;

            // Here x derives from or implements y: for example, Compare(typeof(string),
            // typeof(object)) returns -1, so string sorts first.
            if (y.IsAssignableFrom(x))
                return -1;

            if (x.IsAssignableFrom(y))
                return 1;

            // Unrelated types get an order from their hash codes.
            return _defaultComparer.Compare(x.GetHashCode(), y.GetHashCode());
        }
    }

    [Immutable]
    public sealed class ReverseCompareTypesByInheritanceHierarchy : IComparer<Type>
    {
        private readonly Comparer<int> _defaultComparer = Comparer<int>.Default;

        public int Compare(Type? x, Type? y)
        {
            if (x == y)
                return 0;
            if (x == null)
                return 1;
            if (y == null)
                return -1;

            // Flipped signs: Compare(typeof(string), typeof(object)) returns 1 here.
            if (y.IsAssignableFrom(x))
                return 1;

            if (x.IsAssignableFrom(y))
                return -1;

            return _defaultComparer.Compare(x.GetHashCode(), y.GetHashCode());
        }
    }
}
