/*
 * Keeps syntax errors in a sorted list and keeps their positions in step with text edits.
 * PositionChanged shifts each error's start and end after an edit at (x, y) by deltaX columns and
 * deltaY lines, and BlockDeleting removes errors whose whole range lies inside a deleted
 * rectangle. The overloads that take a comparer use FindLast with a probe error at the edit point
 * to pick a starting index instead of scanning from the front, which relies on the list being
 * sorted by that comparer. FindErrorAt uses the same search to find the error that starts at, or
 * covers, a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Veldevik.Common;

namespace Veldevik.Syntax
{
    /// <summary>
    /// A class to collect syntax errors.
    /// </summary>
    [Serializable]
    public class SyntaxErrors : SortList<ISyntaxError>, ISyntaxErrors
    {
        /// <inheritdoc/>
        public virtual bool PositionChanged(int x, int y, int deltaX, int deltaY)
        {
            bool result = false;
            foreach (ISyntaxError error in this)
            {
                IRange range = error.Range;
                Point point = range.StartPoint;
                // When the edit adds or removes no lines, errors starting on lines below y cannot
                // move, so the loop stops at the first one; this relies on the list being ordered
                // by start line.
                if (deltaY == 0 && point.Y > y)
                {
                    break;
                }

                // The last argument is false for the start point and true for the end point, so
                // the two ends of one range may be treated differently when they sit exactly at
                // the edit point.
                if (Range.UpdatePos(x, y, deltaX, deltaY, ref point, false))
                {
                    range.StartPoint = point;
                    result = true;
                }

                point = range.EndPoint;
                if (Range.UpdatePos(x, y, deltaX, deltaY, ref point, true))
                {
                    range.EndPoint = point;
                    result = true;
                }
            }

            return result;
        }

        /// <inheritdoc/>
        public virtual bool BlockDeleting(Rectangle rect)
        {
            bool result = false;
            // Walks backward so that RemoveAt does not shift the items still to be visited.
            for (int i = Count - 1; i >= 0; i--)
            {
                IRange range = this[i].Range;
                // The end point is tested one column to the left, clamped at 0, so an end of (5,
                // 2) is checked as (4, 2).
                if (InsideRange(range.StartPoint, rect) &&
                    InsideRange(new Point(Math.Max(range.EndPoint.X - 1, 0), range.EndPoint.Y), rect))
                {
                    RemoveAt(i);
                    result = true;
                }
            }

            return result;
        }

        /// <inheritdoc/>
        public virtual bool PositionChanged(int x, int y, int deltaX, int deltaY, IComparer<ISyntaxError> comparer)
        {
            bool result = false;
            // With no exact match, the index steps back one so that the error just before the edit
            // point, which may span it, is still updated; Math.Max keeps the start at 0 or above.
            if (!FindLast(new SyntaxError(new Point(x, y)), out int index, comparer))
                index--;

            for (int i = Math.Max(index, 0); i < Count; i++)
            {
                ISyntaxError error = this[i];
                Point point1 = error.Position;
                Point point2 = error.Range.EndPoint;
                if (deltaY == 0 && point1.Y > y)
                {
                    break;
                }

                if (UpdatePos(x, y, deltaX, deltaY, ref point1, false))
                {
                    error.Position = point1;
                    result = true;
                }

                if (UpdatePos(x, y, deltaX, deltaY, ref point2, true))
                {
                    error.Range.EndPoint = point2;
                    result = true;
                }
            }

            return result;
        }

        /// <inheritdoc/>
        public virtual bool BlockDeleting(Rectangle rect, IComparer<ISyntaxError> comparer)
        {
            bool result = false;
            // Starts just past the last error at the rectangle's bottom-right corner and walks
            // back, stopping once errors start above rect.Top, since those cannot lie inside.
            if (FindLast(new SyntaxError(new Point(rect.Right, rect.Bottom)), out int index, comparer))
                index++;

            for (int i = Math.Min(index, Count - 1); i >= 0; i--)
            {
                ISyntaxError error = this[i];
                if (error.Position.Y < rect.Top)
                {
                    break;
                }

                if (InsideRange(error.Position, rect) &&
                    InsideRange(error.Range.EndPoint, rect, true))
                {
                    RemoveAt(i);
                    result = true;
                }
            }

            return result;
        }

        /// <inheritdoc/>
        public virtual bool FindErrorAt(Point position, bool exact, out int index, IComparer<ISyntaxError> comparer)
        {
            bool ok = FindLast(new SyntaxError(position), out index, comparer);

            // For an inexact lookup with no error starting at position, the preceding error
            // matches if position falls between its Position and EndPoint inclusive; for example,
            // an error from (2, 1) to (8, 1) matches (5, 1). Otherwise false is returned with
            // index already decremented.
            if (!exact && !ok)
            {
                index--;
                if (index >= 0 && index < Count)
                {
                    ISyntaxError error = this[index];
                    Point point1 = error.Position;
                    Point point2 = error.Range.EndPoint;

                    if ((point1.Y < position.Y || (point1.Y == position.Y && point1.X <= position.X)) &&
                        (point2.Y > position.Y || (point2.Y == position.Y && point2.X >= position.X)))
                        return true;
                }
            }

            return ok;
        }
    }
}
