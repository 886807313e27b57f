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
        None = 0,
        NoCollapse = 1,
        NoOutline = 2,
        NameIsTag = 4,
        BeginPositionAsName = 8,
        EndsWithSemicolon = 16,
        CollapsedByDefault = 32,
    }

    /// <summary>
    /// Represents a node of the syntax tree built by a parser.
    /// </summary>
    public interface ISyntaxNode
    {
        string Name { get; set; }

        int NodeType { get; set; }

        Point Position { get; set; }

        IRange Range { get; }

        ISyntaxNode Parent { get; set; }

        SyntaxNodeOptions Options { get; set; }

        bool HasChildren { get; }

        bool HasAttributes { get; }

        bool HasErrors { get; }

        IEnumerable<ISyntaxNode> ChildList { get; }

        IEnumerable<ISyntaxAttribute> AttributeList { get; }

        IEnumerable<ISyntaxError> ErrorList { get; }

        void AddChild(ISyntaxNode node);

        void AddChildren(ISyntaxNodes nodes);

        void AddAttribute(ISyntaxAttribute attribute);

        void AddAttributes(ISyntaxAttributes attributes);

        void AddError(ISyntaxError error);

        /// <summary>
        /// Finds the first attribute with the given name.
        /// </summary>
        ISyntaxAttribute FindAttribute(string name);

        /// <summary>
        /// Finds the first descendant node of the given type (depth first).
        /// </summary>
        ISyntaxNode FindNode(int nodeType);

        void Clear();

        bool PositionChanged(int x, int y, int deltaX, int deltaY, IComparer<ISyntaxNode> comparer);

        bool BlockDeleting(Rectangle rect, IComparer<ISyntaxNode> comparer);
    }

    /// <summary>
    /// Represents a collection of syntax nodes sorted by position.
    /// </summary>
    public interface ISyntaxNodes : IList<ISyntaxNode>
    {
        bool PositionChanged(int x, int y, int deltaX, int deltaY, IComparer<ISyntaxNode> comparer);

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

        public SyntaxNode(Point position, string name)
            : this(position, name, 0, SyntaxNodeOptions.None)
        {
        }

        public SyntaxNode(Point position, string name, int nodeType)
            : this(position, name, nodeType, SyntaxNodeOptions.None)
        {
        }

        public SyntaxNode(Point position, string name, int nodeType, SyntaxNodeOptions options)
        {
            Position = position;
            range.EndPoint = position;
            Name = name;
            NodeType = nodeType;
            Options = options;
        }

        public virtual string Name { get; set; }

        public virtual int NodeType { get; set; }

        /// <summary>
        /// Gets or sets the start of the node (the start point of <see cref="Range"/>).
        /// </summary>
        public virtual Point Position
        {
            get { return range.StartPoint; }
            set { range.StartPoint = value; }
        }

        public virtual IRange Range => range;

        public virtual ISyntaxNode Parent { get; set; }

        public virtual SyntaxNodeOptions Options { get; set; }

        public bool HasChildren => childList != null && childList.Count > 0;

        public bool HasAttributes => attributeList != null && attributeList.Count > 0;

        public bool HasErrors => errorList != null && errorList.Count > 0;

        public IEnumerable<ISyntaxNode> ChildList => childList ?? (IEnumerable<ISyntaxNode>)Array.Empty<ISyntaxNode>();

        public IEnumerable<ISyntaxAttribute> AttributeList => attributeList ?? (IEnumerable<ISyntaxAttribute>)Array.Empty<ISyntaxAttribute>();

        public IEnumerable<ISyntaxError> ErrorList => errorList ?? (IEnumerable<ISyntaxError>)Array.Empty<ISyntaxError>();

        public virtual void AddChild(ISyntaxNode node)
        {
            (childList ??= new SyntaxNodes()).Add(node);
            node.Parent = this;
        }

        public virtual void AddChildren(ISyntaxNodes nodes)
        {
            foreach (var node in nodes)
                AddChild(node);
        }

        public virtual void AddAttribute(ISyntaxAttribute attribute)
        {
            (attributeList ??= new SyntaxAttributes()).Add(attribute);
        }

        public virtual void AddAttributes(ISyntaxAttributes attributes)
        {
            foreach (var attribute in attributes)
                AddAttribute(attribute);
        }

        public virtual void AddError(ISyntaxError error)
        {
            (errorList ??= new SyntaxErrors()).Add(error);
        }

        public virtual ISyntaxAttribute FindAttribute(string name)
        {
            foreach (var attribute in AttributeList)
            {
                if (attribute.Name == name)
                    return attribute;
            }

            return null;
        }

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
        string Name { get; set; }

        Point Position { get; set; }

        IRange Range { get; }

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

        public SyntaxAttribute(Point position, string name, object value)
        {
            Position = position;
            range.EndPoint = new Point(position.X + ((value as string)?.Length ?? 0), position.Y);
            Name = name;
            Value = value;
        }

        public virtual string Name { get; set; }

        public virtual Point Position
        {
            get { return range.StartPoint; }
            set { range.StartPoint = value; }
        }

        public virtual IRange Range => range;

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
