/*
 * Provides List-specific First, Last, Any and predicate index search, which read Count and the
 * indexer directly instead of enumerating.
 */
using Zalvedor.Core.Geo.GeoPix;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zalvedor.Core.Geo.GeoPix.Linq
{
    public static class ListExtensions
    {
        public static T First<T>(this List<T> list)
        {
            // Throws on an empty list, as Last does.
            return list[0];
        }
        public static int FirstIndexOf<T>(this List<T> list, Func<T, bool> pred)
        {
            for (var ii = 0; ii < list.Count; ii += 1)
                if (pred.Invoke(list[ii]))
                    return ii;

            // -1 means no element matched, including for an empty list.
            return -1;
        }

        public static T Last<T>(this List<T> list)
        {
            return list[list.Count - 1];
        }

        public static bool Any<T>(this List<T> list)
        {
            return list.Count > 0;
        }
    }
}
