using System;
using System.Collections.Generic;
using System.Drawing;

using Veldevik.Common;

namespace Veldevik.Syntax
{
    /// <summary>
    /// The kind of a syntax error.
    /// </summary>
    public enum SyntaxErrorType
    {
        Error,
        Warning,
        Info,
        Hidden,
    }

    /// <summary>
    /// Represents a syntax error found by a parser.
    /// </summary>
    public interface ISyntaxError
    {
        /// <summary>
        /// Gets or sets the start of the error (the start point of <see cref="Range"/>).
        /// </summary>
        Point Position { get; set; }

        IRange Range { get; set; }

        string Name { get; set; }

        string Description { get; set; }

        SyntaxErrorType ErrorType { get; set; }

        string ErrorCode { get; set; }

        object UserData { get; set; }
    }

    /// <summary>
    /// Represents a collection of syntax errors sorted by position.
    /// </summary>
    public interface ISyntaxErrors : IList<ISyntaxError>
    {
        bool PositionChanged(int x, int y, int deltaX, int deltaY);

        bool BlockDeleting(Rectangle rect);

        bool PositionChanged(int x, int y, int deltaX, int deltaY, IComparer<ISyntaxError> comparer);

        bool BlockDeleting(Rectangle rect, IComparer<ISyntaxError> comparer);

        bool FindErrorAt(Point position, bool exact, out int index, IComparer<ISyntaxError> comparer);
    }

    /// <summary>
    /// Represents a syntax error found by a parser.
    /// </summary>
    [Serializable]
    public class SyntaxError : ISyntaxError
    {
        public SyntaxError()
        {
        }

        public SyntaxError(Point position)
        {
            Range = new Range(position, position);
        }

        public SyntaxError(Point position, string name, string description)
            : this(position)
        {
            Range.EndPoint = new Point(position.X + (name?.Length ?? 0), position.Y);
            Name = name;
            Description = description;
        }

        public SyntaxError(Point position, string name, string description, string errorCode)
            : this(position, name, description)
        {
            ErrorCode = errorCode;
        }

        public virtual Point Position
        {
            get { return Range.StartPoint; }
            set { Range.StartPoint = value; }
        }

        public virtual IRange Range { get; set; } = new Range();

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public virtual SyntaxErrorType ErrorType { get; set; }

        public virtual string ErrorCode { get; set; }

        public virtual object UserData { get; set; }

        public override string ToString() => $"{Position}: {Description}";
    }
}
