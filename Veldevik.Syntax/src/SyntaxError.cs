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
        /// <summary>
        /// An error.
        /// </summary>
        Error,
        /// <summary>
        /// A warning.
        /// </summary>
        Warning,
        /// <summary>
        /// An information message.
        /// </summary>
        Info,
        /// <summary>
        /// A hidden message, not marked in the editor.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the text range of the error.
        /// </summary>
        IRange Range { get; set; }

        /// <summary>
        /// Gets or sets the name of what the error is about, e.g. a tag or token.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets the kind of the error.
        /// </summary>
        SyntaxErrorType ErrorType { get; set; }

        /// <summary>
        /// Gets or sets the error code, e.g. a compiler diagnostic id.
        /// </summary>
        string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets custom data attached to the error.
        /// </summary>
        object UserData { get; set; }
    }

    /// <summary>
    /// Represents a collection of syntax errors sorted by position.
    /// </summary>
    public interface ISyntaxErrors : IList<ISyntaxError>
    {
        /// <summary>
        /// Moves the errors after an insert or delete at (x, y).
        /// </summary>
        bool PositionChanged(int x, int y, int deltaX, int deltaY);

        /// <summary>
        /// Removes the errors that lie wholly inside a deleted block.
        /// </summary>
        bool BlockDeleting(Rectangle rect);

        /// <summary>
        /// Moves the errors after an insert or delete at (x, y), using the sort order.
        /// </summary>
        bool PositionChanged(int x, int y, int deltaX, int deltaY, IComparer<ISyntaxError> comparer);

        /// <summary>
        /// Removes the errors that lie wholly inside a deleted block, using the sort order.
        /// </summary>
        bool BlockDeleting(Rectangle rect, IComparer<ISyntaxError> comparer);

        /// <summary>
        /// Finds the error at a position; when not exact, also one whose range holds it.
        /// </summary>
        bool FindErrorAt(Point position, bool exact, out int index, IComparer<ISyntaxError> comparer);
    }

    /// <summary>
    /// Represents a syntax error found by a parser.
    /// </summary>
    [Serializable]
    public class SyntaxError : ISyntaxError
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxError"/> class.
        /// </summary>
        public SyntaxError()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxError"/> class at a position.
        /// </summary>
        public SyntaxError(Point position)
        {
            Range = new Range(position, position);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxError"/> class with a name and description.
        /// </summary>
        public SyntaxError(Point position, string name, string description)
            : this(position)
        {
            Range.EndPoint = new Point(position.X + (name?.Length ?? 0), position.Y);
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxError"/> class with an error code.
        /// </summary>
        public SyntaxError(Point position, string name, string description, string errorCode)
            : this(position, name, description)
        {
            ErrorCode = errorCode;
        }

        /// <inheritdoc/>
        public virtual Point Position
        {
            get { return Range.StartPoint; }
            set { Range.StartPoint = value; }
        }

        /// <inheritdoc/>
        public virtual IRange Range { get; set; } = new Range();

        /// <inheritdoc/>
        public virtual string Name { get; set; }

        /// <inheritdoc/>
        public virtual string Description { get; set; }

        /// <inheritdoc/>
        public virtual SyntaxErrorType ErrorType { get; set; }

        /// <inheritdoc/>
        public virtual string ErrorCode { get; set; }

        /// <inheritdoc/>
        public virtual object UserData { get; set; }

        /// <summary>
        /// Returns the position and the description of the error.
        /// </summary>
        public override string ToString() => $"{Position}: {Description}";
    }
}
