using System;
using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Common
{
    /// <summary>
    /// A list kept sorted by its users, with binary search and text-point helpers.
    /// </summary>
    [Serializable]
    public class SortList<T> : List<T>
    {
        /// <summary>
        /// Searches for the first item equal to the key.
        /// </summary>
        /// <returns>true with the index of the first equal item; else false with the index where the key would be inserted.</returns>
        public bool FindFirst(T key, out int index, IComparer<T> comparer)
        {
            return Find(key, out index, comparer, false);
        }

        /// <summary>
        /// Searches for the last item equal to the key.
        /// </summary>
        /// <returns>true with the index of the last equal item; else false with the index where the key would be inserted.</returns>
        public bool FindLast(T key, out int index, IComparer<T> comparer)
        {
            return Find(key, out index, comparer, true);
        }

        /// <summary>
        /// Gets a value indicating whether a text point lies in the block from (rect.Left, rect.Top) to (rect.Right, rect.Bottom), the end excluded.
        /// </summary>
        public bool InsideRange(Point position, Rectangle rect)
        {
            return InsideRange(position, rect, false);
        }

        /// <summary>
        /// Gets a value indicating whether a text point lies in the block from (rect.Left, rect.Top) to (rect.Right, rect.Bottom).
        /// </summary>
        public bool InsideRange(Point position, Rectangle rect, bool includeEnd)
        {
            bool afterStart = position.Y > rect.Top || (position.Y == rect.Top && position.X >= rect.Left);
            bool beforeEnd = position.Y < rect.Bottom || (position.Y == rect.Bottom &&
                (includeEnd ? position.X <= rect.Right : position.X < rect.Right));
            return afterStart && beforeEnd;
        }

        /// <summary>
        /// Moves a text point after an insert or delete at (x, y); see <see cref="Range.UpdatePos"/>.
        /// </summary>
        protected static bool UpdatePos(int x, int y, int deltaX, int deltaY, ref Point position, bool isEnd)
        {
            return Range.UpdatePos(x, y, deltaX, deltaY, ref position, isEnd);
        }

        private bool Find(T key, out int index, IComparer<T> comparer, bool last)
        {
            int low = 0;
            int high = Count - 1;
            bool found = false;
            while (low <= high)
            {
                int mid = (low + high) / 2;
                int cmp = comparer.Compare(this[mid], key);
                if (cmp == 0)
                    found = true;
                if (cmp < 0 || (cmp == 0 && last))
                    low = mid + 1;
                else
                    high = mid - 1;
            }

            index = found && last ? low - 1 : low;
            return found;
        }
    }
}
