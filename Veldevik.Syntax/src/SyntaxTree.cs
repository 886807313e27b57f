using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Syntax
{
    /// <summary>
    /// Represents the tree of syntax nodes built by a parser.
    /// </summary>
    public interface ISyntaxTree
    {
        /// <summary>
        /// Gets the root node.
        /// </summary>
        ISyntaxNode Root { get; }

        /// <summary>
        /// Gets the node that new nodes are added to (the last pushed, else the root).
        /// </summary>
        ISyntaxNode Current { get; }

        /// <summary>
        /// Pushes a node; it becomes <see cref="Current"/>.
        /// </summary>
        void Push(ISyntaxNode node);

        /// <summary>
        /// Pops the current node and returns it (the root when none is pushed).
        /// </summary>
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

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxTree"/> class with an empty root.
        /// </summary>
        public SyntaxTree()
        {
            Root = new SyntaxNode(Point.Empty, string.Empty);
        }

        /// <inheritdoc/>
        public ISyntaxNode Root { get; }

        /// <inheritdoc/>
        public ISyntaxNode Current => stack.Count > 0 ? stack.Peek() : Root;

        /// <summary>
        /// Gets the number of pushed nodes.
        /// </summary>
        public int Level => stack.Count;

        /// <inheritdoc/>
        public void Push(ISyntaxNode node) => stack.Push(node);

        /// <inheritdoc/>
        public ISyntaxNode Pop() => stack.Count > 0 ? stack.Pop() : Root;

        /// <inheritdoc/>
        public void Clear()
        {
            stack.Clear();
            Root.Clear();
            Root.Options = SyntaxNodeOptions.None;
            Root.Range.EndPoint = Point.Empty;
        }
    }
}
