using System;
using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// Event args for CodeEditor.ScrollBarPaint event.
    /// </summary>
    public class ScrollBarPaintEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollBarPaintEventArgs"/> class.
        /// </summary>
        /// <param name="graphics">Graphics paint is happening on.</param>
        /// <param name="scrollBarRect">Scroll bar rectangle.</param>
        /// <param name="trackRect">Track rectangle.</param>
        public ScrollBarPaintEventArgs(Graphics graphics, Rectangle scrollBarRect, Rectangle trackRect)
        {
            // The Graphics is kept as passed; this class neither checks it for null nor disposes
            // it. Both rectangles are structs, so later changes to the caller's copies do not
            // reach these properties.
            Graphics = graphics;
            ScrollBarRect = scrollBarRect;
            TrackRect = trackRect;
        }

        /// <summary>
        /// The graphics to paint on.
        /// </summary>
        public Graphics Graphics { get; private set; }

        /// <summary>
        /// Scroll bar rectangle.
        /// </summary>
        public Rectangle ScrollBarRect { get; private set; }

        /// <summary>
        /// Track rectangle.
        /// </summary>
        public Rectangle TrackRect { get; private set; }
    }
}
