using System.Drawing;
using Veldevik.Syntax;

namespace Veldevik.Editor
{
    /// <summary>
    /// Holds the colors the editor paints syntax errors, warnings and information messages with.
    /// </summary>
    public class SyntaxPaint
    {
        /// <summary>
        /// Gets or sets the color of syntax errors.
        /// </summary>
        public Color SyntaxErrorsForeColor { get; set; } = SyntaxConsts.DefaultSyntaxErrorsForeColor;

        /// <summary>
        /// Gets or sets the color of warnings.
        /// </summary>
        public Color SyntaxWarningForeColor { get; set; } = SyntaxConsts.DefaultSyntaxWarningForeColor;

        /// <summary>
        /// Gets or sets the color of information messages.
        /// </summary>
        public Color InfoForeColor { get; set; } = SyntaxConsts.DefaultInfoForeColor;
    }
}
