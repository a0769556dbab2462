using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static IEnumerable<T> Append<T>(this IEnumerable<T> items, IEnumerable<T> more)
        {
            return items.Concat(more);
        }
    }
}
