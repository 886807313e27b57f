using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// Represents a style that a line can be highlighted with.
    /// </summary>
    public interface ILineStyle
    {
        /// <summary>
        /// Gets the text color of the style.
        /// </summary>
        Color ForeColor { get; }
    }
}
