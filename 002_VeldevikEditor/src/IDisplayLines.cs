using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// Represents the lines of the editor as they are displayed.
    /// </summary>
    public interface IDisplayLines
    {
        /// <summary>
        /// Gets the count of display lines.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Converts a text position (X is the char, Y the line) to a display position.
        /// </summary>
        Point PointToDisplayPoint(Point point);
    }
}
