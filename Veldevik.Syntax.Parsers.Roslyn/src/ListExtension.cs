/*
 * Helpers for comparing and hashing lists of strings: element-wise equality, replacing one list's
 * contents with another's, and an order-sensitive combined hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    static class ListExtension
    {
        public static bool EqualsTo(
            this IList<string> x, IList<string> y, bool ignoreCase)
        {
            if (x.Count != y.Count) return false;

            for (int i = 0; i < x.Count; i++)
            {
                if (string.Compare(x[i], y[i], ignoreCase) != 0) return false;
            }

            return true;
        }

        public static void CopyTo(this IList<string> source, IList<string> dest)
        {
            dest.Clear();

            foreach (var item in source)
                dest.Add(item);
        }

        /// <summary>
        /// Multiplies the new hash by a fixed constant and adds the running value, wrapping on
        /// overflow.
        /// </summary>
        public static int CombineHash(int newHash, int currentHash)
        {
            return unchecked((newHash * (int)0xA5555529) + currentHash);
        }

        /// <summary>
        /// Folds the items in order starting from 0, so an empty list hashes to 0 and reordering
        /// items usually changes the result.
        /// </summary>
        public static int GetHashValues(this IList<string> values)
        {
            int result = 0;
            foreach (var item in values)
            {
                result = CombineHash(item.GetHashCode(), result);
            }

            return result;
        }
    }
}
