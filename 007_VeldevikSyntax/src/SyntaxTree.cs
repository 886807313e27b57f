using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Syntax
{
    /// <summary>
    /// Represents the tree of syntax nodes built by a parser.
    /// </summary>
    public interface ISyntaxTree
    {
        ISyntaxNode Root { get; }

        /// <summary>
        /// Gets the node that new nodes are added to (the last pushed, else the root).
        /// </summary>
        ISyntaxNode Current { get; }

        void Push(ISyntaxNode node);

        ISyntaxNode Pop();

        /// <summary>
        /// Removes all nodes.
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// Represents the tree of syntax nodes built by a parser.
    /// </summary>
    internal class SyntaxTree : ISyntaxTree
    {
        private readonly Stack<ISyntaxNode> stack = new Stack<ISyntaxNode>();

        public SyntaxTree()
        {
            Root = new SyntaxNode(Point.Empty, string.Empty);
        }

        public ISyntaxNode Root { get; }

        public ISyntaxNode Current => stack.Count > 0 ? stack.Peek() : Root;

        /// <summary>
        /// Gets the number of pushed nodes.
        /// </summary>
        public int Level => stack.Count;

        public void Push(ISyntaxNode node) => stack.Push(node);

        public ISyntaxNode Pop() => stack.Count > 0 ? stack.Pop() : Root;

        public void Clear()
        {
            stack.Clear();
            Root.Clear();
            Root.Options = SyntaxNodeOptions.None;
            Root.Range.EndPoint = Point.Empty;
        }
    }
}
