/*
 * Checks that collections of syntax nodes and syntax errors shift their positions after text is
 * inserted or deleted, drop the items inside a deleted block, and find an error at a point. A
 * comparer that orders items by start point, line first and column second, is passed to the calls
 * that accept one. As the inline comments show, PositionChanged takes a column, a line, a column
 * delta and a line delta.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax;
using Xunit;

namespace Veldevik.Syntax.Tests
{
    public class SyntaxCollectionsTests
    {
        /// <summary>
        /// Orders items by the point the delegate picks, comparing lines first and columns second,
        /// so (9, 1) sorts before (0, 2).
        /// </summary>
        private class ByStart<T> : IComparer<T>
        {
            private readonly System.Func<T, Point> start;

            public ByStart(System.Func<T, Point> start) => this.start = start;

            public int Compare(T a, T b)
            {
                Point p = start(a), q = start(b);
                return p.Y != q.Y ? p.Y.CompareTo(q.Y) : p.X.CompareTo(q.X);
            }
        }

        /// <summary>
        /// Builds a node that starts at (x1, y1) and moves the end of its range to (x2, y2).
        /// </summary>
        private static SyntaxNode Node(string name, int x1, int y1, int x2, int y2)
        {
            var node = new SyntaxNode(new Point(x1, y1), name);
            node.Range.EndPoint = new Point(x2, y2);
            return node;
        }

        [Fact]
        public void NodesFollowInsertAndDelete()
        {
            var comparer = new ByStart<ISyntaxNode>(x => x.Range.StartPoint);
            var a = Node("a", 2, 1, 8, 1);
            var b = Node("b", 0, 3, 5, 5);
            var c = Node("c", 2, 4, 4, 4);
            b.AddChild(c);
            var nodes = new SyntaxNodes { a, b };

            // a spans (2, 1) to (8, 1); two characters typed at column 3 leave its start alone and
            // move its end from column 8 to 10.
            Assert.True(nodes.PositionChanged(3, 1, 2, 0, comparer));      // "xy" typed at (3, 1)
            Assert.Equal(new Point(2, 1), a.Range.StartPoint);
            Assert.Equal(new Point(10, 1), a.Range.EndPoint);
            Assert.True(nodes.PositionChanged(0, 2, 0, 1, comparer));      // a line inserted before line 2
            Assert.Equal(new Point(0, 4), b.Range.StartPoint);
            Assert.Equal(new Point(4, 5), c.Range.EndPoint);
            Assert.Equal(new Point(10, 1), a.Range.EndPoint);

            Assert.True(nodes.BlockDeleting(Rectangle.FromLTRB(0, 4, 0, 7), comparer));
            Assert.Equal(new[] { a }, nodes);
            // Deleting three characters from column 5 pulls a's end back from column 10 to 7.
            Assert.True(nodes.PositionChanged(5, 1, -3, 0, comparer));     // (5, 1)..(8, 1) deleted
            Assert.Equal(new Point(7, 1), a.Range.EndPoint);
        }

        [Fact]
        public void ErrorsFollowEditsAndAreFoundAtAPoint()
        {
            var comparer = new ByStart<ISyntaxError>(x => x.Position);
            var e1 = new SyntaxError(new Point(2, 1), "e1", "first");
            var e2 = new SyntaxError(new Point(0, 3), "e2", "second");
            var errors = new SyntaxErrors { e1, e2 };

            // With false, (3, 1), which lies past e1's start at (2, 1), finds index 0; with true
            // it does not, while e2's own position (0, 3) does.
            Assert.True(errors.FindErrorAt(new Point(3, 1), false, out int index, comparer));
            Assert.Equal(0, index);
            Assert.False(errors.FindErrorAt(new Point(3, 1), true, out _, comparer));
            Assert.True(errors.FindErrorAt(new Point(0, 3), true, out index, comparer));
            Assert.Equal(1, index);
            Assert.False(errors.FindErrorAt(new Point(5, 2), false, out _, comparer));

            Assert.True(errors.PositionChanged(0, 0, 0, 2));                // two lines inserted at the top
            Assert.Equal(new Point(2, 3), e1.Position);
            Assert.True(errors.PositionChanged(0, 4, 0, -1, comparer));     // line 4 deleted
            Assert.Equal(new Point(0, 4), e2.Position);
            Assert.True(errors.BlockDeleting(Rectangle.FromLTRB(0, 3, 9, 3), comparer));
            Assert.Equal(new[] { e2 }, errors);
            Assert.True(errors.BlockDeleting(Rectangle.FromLTRB(0, 4, 9, 4)));
            Assert.Empty(errors);
        }
    }
}
