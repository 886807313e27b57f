using System;
using System.Collections.Generic;

namespace Veldevik.Common
{
    /// <summary>
    /// Extension methods for lists.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Finds the index of the first item that matches <paramref name="predicate"/>.
        /// </summary>
        /// <param name="list">The list to search.</param>
        /// <param name="predicate">The condition to match.</param>
        /// <returns>The index of the first match, or -1 if no item matches.</returns>
        public static int IndexOfFirst<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                    return i;
            }

            return -1;
        }
    }
}
