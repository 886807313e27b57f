using System;
using System.Collections.Generic;
using System.Drawing;

using Veldevik.Common;

namespace Veldevik.Syntax
{
    /// <summary>
    /// Options of a syntax node.
    /// </summary>
    [Flags]
    public enum SyntaxNodeOptions
    {
        /// <summary>
        /// No options.
        /// </summary>
        None = 0,
        /// <summary>
        /// The node cannot be collapsed.
        /// </summary>
        NoCollapse = 1,
        /// <summary>
        /// The node gives no outlining range.
        /// </summary>
        NoOutline = 2,
        /// <summary>
        /// The name of the node is a tag name.
        /// </summary>
        NameIsTag = 4,
        /// <summary>
        /// The node starts at its name.
        /// </summary>
        BeginPositionAsName = 8,
        /// <summary>
        /// The node ends with a semicolon.
        /// </summary>
        EndsWithSemicolon = 16,
        /// <summary>
        /// The outlining range of the node starts collapsed.
        /// </summary>
        CollapsedByDefault = 32,
    }

    /// <summary>
    /// Represents a node of the syntax tree built by a parser.
    /// </summary>
    public interface ISyntaxNode
    {
        /// <summary>
        /// Gets or sets the name of the node.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the node, a number the parser defines.
        /// </summary>
        int NodeType { get; set; }

        /// <summary>
        /// Gets or sets the start of the node.
        /// </summary>
        Point Position { get; set; }

        /// <summary>
        /// Gets the text range of the node.
        /// </summary>
        IRange Range { get; }

        /// <summary>
        /// Gets or sets the parent node.
        /// </summary>
        ISyntaxNode Parent { get; set; }

        /// <summary>
        /// Gets or sets the options of the node.
        /// </summary>
        SyntaxNodeOptions Options { get; set; }

        /// <summary>
        /// Gets a value indicating whether the node has children.
        /// </summary>
        bool HasChildren { get; }

        /// <summary>
        /// Gets a value indicating whether the node has attributes.
        /// </summary>
        bool HasAttributes { get; }

        /// <summary>
        /// Gets a value indicating whether the node has errors.
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        IEnumerable<ISyntaxNode> ChildList { get; }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        IEnumerable<ISyntaxAttribute> AttributeList { get; }

        /// <summary>
        /// Gets the errors.
        /// </summary>
        IEnumerable<ISyntaxError> ErrorList { get; }

        /// <summary>
        /// Adds a child node and sets its parent.
        /// </summary>
        void AddChild(ISyntaxNode node);

        /// <summary>
        /// Adds the nodes as children.
        /// </summary>
        void AddChildren(ISyntaxNodes nodes);

        /// <summary>
        /// Adds an attribute.
        /// </summary>
        void AddAttribute(ISyntaxAttribute attribute);

        /// <summary>
        /// Adds the attributes.
        /// </summary>
        void AddAttributes(ISyntaxAttributes attributes);

        /// <summary>
        /// Adds an error.
        /// </summary>
        void AddError(ISyntaxError error);

        /// <summary>
        /// Finds the first attribute with the given name.
        /// </summary>
        ISyntaxAttribute FindAttribute(string name);

        /// <summary>
        /// Finds the first descendant node of the given type (depth first).
        /// </summary>
        ISyntaxNode FindNode(int nodeType);

        /// <summary>
        /// Removes the children, attributes and errors.
        /// </summary>
        void Clear();

        /// <summary>
        /// Moves the children, attributes and errors after an insert or delete at (x, y).
        /// </summary>
        bool PositionChanged(int x, int y, int deltaX, int deltaY, IComparer<ISyntaxNode> comparer);

        /// <summary>
        /// Removes the children and errors that lie wholly inside a deleted block.
        /// </summary>
        bool BlockDeleting(Rectangle rect, IComparer<ISyntaxNode> comparer);
    }

    /// <summary>
    /// Represents a collection of syntax nodes sorted by position.
    /// </summary>
    public interface ISyntaxNodes : IList<ISyntaxNode>
    {
        /// <summary>
        /// Moves the nodes after an insert or delete at (x, y).
        /// </summary>
        bool PositionChanged(int x, int y, int deltaX, int deltaY, IComparer<ISyntaxNode> comparer);

        /// <summary>
        /// Removes the nodes that lie wholly inside a deleted block.
        /// </summary>
        bool BlockDeleting(Rectangle rect, IComparer<ISyntaxNode> comparer);
    }

    /// <summary>
    /// Represents a node of the syntax tree.
    /// </summary>
    [Serializable]
    internal class SyntaxNode : ISyntaxNode
    {
        private SyntaxNodes childList;
        private SyntaxAttributes attributeList;
        private SyntaxErrors errorList;
        private readonly Range range = new Range();

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxNode"/> class.
        /// </summary>
        public SyntaxNode(Point position, string name)
            : this(position, name, 0, SyntaxNodeOptions.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxNode"/> class of a type.
        /// </summary>
        public SyntaxNode(Point position, string name, int nodeType)
            : this(position, name, nodeType, SyntaxNodeOptions.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxNode"/> class of a type, with options.
        /// </summary>
        public SyntaxNode(Point position, string name, int nodeType, SyntaxNodeOptions options)
        {
            Position = position;
            range.EndPoint = position;
            Name = name;
            NodeType = nodeType;
            Options = options;
        }

        /// <inheritdoc/>
        public virtual string Name { get; set; }

        /// <inheritdoc/>
        public virtual int NodeType { get; set; }

        /// <summary>
        /// Gets or sets the start of the node (the start point of <see cref="Range"/>).
        /// </summary>
        public virtual Point Position
        {
            get { return range.StartPoint; }
            set { range.StartPoint = value; }
        }

        /// <inheritdoc/>
        public virtual IRange Range => range;

        /// <inheritdoc/>
        public virtual ISyntaxNode Parent { get; set; }

        /// <inheritdoc/>
        public virtual SyntaxNodeOptions Options { get; set; }

        /// <inheritdoc/>
        public bool HasChildren => childList != null && childList.Count > 0;

        /// <inheritdoc/>
        public bool HasAttributes => attributeList != null && attributeList.Count > 0;

        /// <inheritdoc/>
        public bool HasErrors => errorList != null && errorList.Count > 0;

        /// <inheritdoc/>
        public IEnumerable<ISyntaxNode> ChildList => childList ?? (IEnumerable<ISyntaxNode>)Array.Empty<ISyntaxNode>();

        /// <inheritdoc/>
        public IEnumerable<ISyntaxAttribute> AttributeList => attributeList ?? (IEnumerable<ISyntaxAttribute>)Array.Empty<ISyntaxAttribute>();

        /// <inheritdoc/>
        public IEnumerable<ISyntaxError> ErrorList => errorList ?? (IEnumerable<ISyntaxError>)Array.Empty<ISyntaxError>();

        /// <inheritdoc/>
        public virtual void AddChild(ISyntaxNode node)
        {
            (childList ??= new SyntaxNodes()).Add(node);
            node.Parent = this;
        }

        /// <inheritdoc/>
        public virtual void AddChildren(ISyntaxNodes nodes)
        {
            foreach (var node in nodes)
                AddChild(node);
        }

        /// <inheritdoc/>
        public virtual void AddAttribute(ISyntaxAttribute attribute)
        {
            (attributeList ??= new SyntaxAttributes()).Add(attribute);
        }

        /// <inheritdoc/>
        public virtual void AddAttributes(ISyntaxAttributes attributes)
        {
            foreach (var attribute in attributes)
                AddAttribute(attribute);
        }

        /// <inheritdoc/>
        public virtual void AddError(ISyntaxError error)
        {
            (errorList ??= new SyntaxErrors()).Add(error);
        }

        /// <inheritdoc/>
        public virtual ISyntaxAttribute FindAttribute(string name)
        {
            foreach (var attribute in AttributeList)
            {
                if (attribute.Name == name)
                    return attribute;
            }

            return null;
        }

        /// <inheritdoc/>
        public virtual ISyntaxNode FindNode(int nodeType)
        {
            foreach (var child in ChildList)
            {
                if (child.NodeType == nodeType)
                    return child;
                var node = child.FindNode(nodeType);
                if (node != null)
                    return node;
            }

            return null;
        }

        /// <inheritdoc/>
        public virtual void Clear()
        {
            childList = null;
            attributeList = null;
            errorList = null;
        }

        /// <summary>
        /// Moves the children, attributes and errors after an insert or delete at (x, y).
        /// </summary>
        public virtual bool PositionChanged(int x, int y, int deltaX, int deltaY, IComparer<ISyntaxNode> comparer)
        {
            bool result = childList != null && childList.PositionChanged(x, y, deltaX, deltaY, comparer);
            foreach (var attribute in AttributeList)
            {
                Point p = attribute.Position;
                if (Common.Range.UpdatePos(x, y, deltaX, deltaY, ref p, false))
                {
                    attribute.Position = p;
                    result = true;
                }
            }

            if (errorList != null && errorList.PositionChanged(x, y, deltaX, deltaY))
                result = true;
            return result;
        }

        /// <summary>
        /// Removes the children and errors that lie wholly inside a deleted block.
        /// </summary>
        public virtual bool BlockDeleting(Rectangle rect, IComparer<ISyntaxNode> comparer)
        {
            bool result = childList != null && childList.BlockDeleting(rect, comparer);
            if (errorList != null && errorList.BlockDeleting(rect))
                result = true;
            return result;
        }

        /// <summary>
        /// Returns the name, type and position of the node.
        /// </summary>
        public override string ToString() => $"{Name} ({NodeType}) {Position}";

        /// <summary>
        /// Gets the numbers of children, attributes and errors.
        /// </summary>
        internal (int, int, int) Counts => (childList?.Count ?? 0, attributeList?.Count ?? 0, errorList?.Count ?? 0);

        /// <summary>
        /// Drops the children, attributes and errors added after <see cref="Counts"/> was read.
        /// </summary>
        internal void Truncate((int Children, int Attributes, int Errors) counts)
        {
            childList?.RemoveRange(counts.Children, childList.Count - counts.Children);
            attributeList?.RemoveRange(counts.Attributes, attributeList.Count - counts.Attributes);
            errorList?.RemoveRange(counts.Errors, errorList.Count - counts.Errors);
        }
    }

    /// <summary>
    /// Represents a named value attached to a syntax node.
    /// </summary>
    public interface ISyntaxAttribute
    {
        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the start of the attribute.
        /// </summary>
        Point Position { get; set; }

        /// <summary>
        /// Gets the text range of the attribute.
        /// </summary>
        IRange Range { get; }

        /// <summary>
        /// Gets or sets the value of the attribute.
        /// </summary>
        object Value { get; set; }
    }

    /// <summary>
    /// Represents a list of syntax attributes.
    /// </summary>
    public interface ISyntaxAttributes : IList<ISyntaxAttribute>
    {
    }

    /// <summary>
    /// Represents a named value attached to a syntax node.
    /// </summary>
    [Serializable]
    public class SyntaxAttribute : ISyntaxAttribute
    {
        private readonly Range range = new Range();

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxAttribute"/> class.
        /// </summary>
        public SyntaxAttribute(Point position, string name, object value)
        {
            Position = position;
            range.EndPoint = new Point(position.X + ((value as string)?.Length ?? 0), position.Y);
            Name = name;
            Value = value;
        }

        /// <inheritdoc/>
        public virtual string Name { get; set; }

        /// <inheritdoc/>
        public virtual Point Position
        {
            get { return range.StartPoint; }
            set { range.StartPoint = value; }
        }

        /// <inheritdoc/>
        public virtual IRange Range => range;

        /// <inheritdoc/>
        public virtual object Value { get; set; }
    }

    /// <summary>
    /// Represents a list of syntax attributes.
    /// </summary>
    [Serializable]
    public class SyntaxAttributes : List<ISyntaxAttribute>, ISyntaxAttributes
    {
    }
}
