using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// Represents the colors the editor paints syntax errors with.
    /// </summary>
    public interface ISyntaxPaint
    {
        /// <summary>
        /// Gets the color of syntax errors.
        /// </summary>
        Color SyntaxErrorsForeColor { get; }

        /// <summary>
        /// Gets the color of warnings.
        /// </summary>
        Color SyntaxWarningForeColor { get; }

        /// <summary>
        /// Gets the color of information messages.
        /// </summary>
        Color InfoForeColor { get; }
    }
}
