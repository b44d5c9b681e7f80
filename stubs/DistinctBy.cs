// Stands in for WebGrease's Microsoft.Ajax.Utilities.DistinctBy (WebGrease is not served here):
// the first item of each key, in order.
using System;
using System.Collections.Generic;

namespace Microsoft.Ajax.Utilities
{
    public static class CollectionExtensions
    {
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
                if (seen.Add(keySelector(item))) yield return item;
        }
    }
}
