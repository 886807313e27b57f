using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// A style that a line can be highlighted with; the text source's line-style marks name it by its index in the editor's line styles.
    /// </summary>
    public class LineStyle
    {
        /// <summary>
        /// Gets or sets the text color of the style.
        /// </summary>
        public Color ForeColor { get; set; }
    }
}
