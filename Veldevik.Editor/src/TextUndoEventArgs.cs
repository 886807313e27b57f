using System;
using System.Drawing;
using Veldevik.Common;

namespace Veldevik.Editor
{
    /// <summary>
    /// Provides data for the
    /// <see cref="TextSource.TextUndo"/> event.
    /// </summary>
    public class TextUndoEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextUndoEventArgs"/> class.
        /// </summary>
        public TextUndoEventArgs(Point position, object data)
        {
            // The point becomes an empty range that starts and ends at it, and Line comes from Y.
            // Position (4, 10) gives Line 10.
            Range = new Range(position, position);
            Line = position.Y;
            Data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextUndoEventArgs"/> class.
        /// </summary>
        public TextUndoEventArgs(IRange? range, int line, object? data)
        {
            // Line is stored as given and not derived from the range. A null range and null data
            // are both accepted.
            Range = range;
            Line = line;
            Data = data;
        }

        /// <summary>
        /// Gets range value.
        /// </summary>
        public IRange? Range { get; set; }

        /// <summary>
        /// Gets line value.
        /// </summary>
        public int Line { get; set; }

        /// <summary>
        /// Gets data value.
        /// </summary>
        public object? Data { get; set; }
    }
}
