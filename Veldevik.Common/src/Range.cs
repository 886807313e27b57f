using System;
using System.Drawing;

namespace Veldevik.Common
{
    /// <summary>
    /// Represents a range of text between two text points (X is the column, Y the line).
    /// </summary>
    public interface IRange
    {
        /// <summary>
        /// Gets or sets the start point of the range.
        /// </summary>
        Point StartPoint { get; set; }

        /// <summary>
        /// Gets or sets the end point of the range.
        /// </summary>
        Point EndPoint { get; set; }
    }

    /// <summary>
    /// Represents a range of text in a file, with the text of its line.
    /// </summary>
    public interface IFileRange : IRange
    {
        /// <summary>
        /// Gets the name of the file that holds the range.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets the text of the line that holds the range.
        /// </summary>
        string LineText { get; }
    }

    /// <summary>
    /// Represents a range of text between two text points.
    /// </summary>
    [Serializable]
    public class Range : IRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Range"/> class.
        /// </summary>
        public Range()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Range"/> class with the given points.
        /// </summary>
        public Range(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Range"/> class with the given coordinates.
        /// </summary>
        public Range(int startX, int startY, int endX, int endY)
            : this(new Point(startX, startY), new Point(endX, endY))
        {
        }

        /// <inheritdoc/>
        public virtual Point StartPoint { get; set; }

        /// <inheritdoc/>
        public virtual Point EndPoint { get; set; }

        /// <summary>
        /// Moves a text point after text was inserted or deleted at (x, y). An insert of deltaY lines
        /// moves the points after (x, y) by deltaY lines, and those on line y by deltaX columns; a delete
        /// (deltaY &lt; 0, or deltaY = 0 and deltaX &lt; 0) removes the text from (x, y) to
        /// (x - deltaX, y - deltaY): points inside it move to (x, y).
        /// An end point at the insert position stays, a start point moves with the inserted text.
        /// </summary>
        /// <returns>true if the point changed.</returns>
        public static bool UpdatePos(int x, int y, int deltaX, int deltaY, ref Point position, bool isEnd)
        {
            Point old = position;
            if (deltaY < 0 || (deltaY == 0 && deltaX < 0))
            {
                int endX = x - deltaX;
                int endY = y - deltaY;
                if (position.Y > endY)
                    position.Y += deltaY;
                else if (position.Y == endY && position.X >= endX)
                    position = new Point(position.X + deltaX, y);
                else if (position.Y > y || (position.Y == y && position.X > x))
                    position = new Point(x, y);
            }
            else if (position.Y > y)
                position.Y += deltaY;
            else if (position.Y == y && (position.X > x || (position.X == x && !isEnd)))
                position = new Point(position.X + deltaX, position.Y + deltaY);

            return position != old;
        }
    }

    /// <summary>
    /// Represents a range of text in a file.
    /// </summary>
    public class FileRange : Range, IFileRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileRange"/> class.
        /// </summary>
        public FileRange(Point startPoint, Point endPoint, string fileName, string lineText)
            : base(startPoint, endPoint)
        {
            FileName = fileName;
            LineText = lineText;
        }

        /// <inheritdoc/>
        public string FileName { get; }

        /// <inheritdoc/>
        public string LineText { get; }
    }
}
