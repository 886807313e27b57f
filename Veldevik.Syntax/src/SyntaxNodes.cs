/*
 * Keeps syntax nodes in a sorted list and keeps their ranges in step with text edits:
 * PositionChanged shifts start and end points after an edit at a point, and BlockDeleting removes
 * nodes lying inside a deleted rectangle. Both find a starting index with FindLast on a probe
 * node, walk the list, and pass the edit on to nodes they visit.
 */
using System;
using System.Collections.Generic;using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;using Veldevik.Common;

namespace Veldevik.Syntax
{
    /// <summary>
    /// Represents collection of <see cref="ISyntaxNode"/>.
    /// </summary>
    [Serializable]
    public class SyntaxNodes : SortList<ISyntaxNode>, ISyntaxNodes
    {
        /// <inheritdoc/>
        public virtual bool PositionChanged(
            int x,
            int y,
            int deltaX,
            int deltaY,
            IComparer<ISyntaxNode> comparer)
        {
            bool result = false;
            int index;

            // On a miss the index moves back one; Math.Max below keeps it from going negative.
            if(!FindLast(new SyntaxNode(new Point(x, y), string.Empty), out index, comparer))
                index--;

            for(int i = Math.Max(index, 0);i<Count;i++)
            {
                var item = this[i];
                var range = item.Range;
                var p = range.StartPoint;
                // With no line change, nodes starting on a later line stay put, so the scan stops
                // at the first one.
                if(deltaY == 0 && p.Y > y)
                {
                    break;
                }

                if(Range.UpdatePos(x, y, deltaX, deltaY, ref p, false))
                {
                    range.StartPoint = p;
                    result = true;
                }

                p = range.EndPoint;

                if(Range.UpdatePos(x, y, deltaX, deltaY, ref p, true))
                {
                    range.EndPoint = p;
                    result = true;
                }

                if(item.PositionChanged(x, y, deltaX, deltaY, comparer))
                    result = true;

            }

            return result;
        }

        /// <inheritdoc/>
        public virtual bool BlockDeleting(Rectangle rect, IComparer<ISyntaxNode> comparer)
        {
            bool result = false;

            int index;
            if(FindLast(
                new SyntaxNode(new Point(rect.Right, rect.Bottom), string.Empty),
                out index, comparer))
            {
                index++;
            }

            // Removing at i while walking down leaves the lower indexes valid.
            for(int i = Math.Min(index, Count - 1); i>=0; i--)
            {
                var node = this[i];
                var range = node.Range;

                if(range.EndPoint.Y < rect.Top)
                {
                    break;
                }

                // The end column is tested one to the left, not below zero. Only nodes with both
                // ends inside are removed; any other node gets the deletion passed on.
                if(InsideRange(range.StartPoint, rect) &&
                   InsideRange(new Point(Math.Max(range.EndPoint.X - 1, 0), range.EndPoint.Y), rect))
                {
                    RemoveAt(i);
                    result = true;
                }
                else if (node.BlockDeleting(rect, comparer))
                    result = true;
            }

            return result;
        }
    }
}
