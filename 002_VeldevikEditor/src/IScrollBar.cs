using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Represents a scroll bar of the editor that others can paint over.
    /// </summary>
    public interface IScrollBar
    {
        /// <summary>
        /// Occurs after the scroll bar has painted itself.
        /// </summary>
        event EventHandler<ScrollBarPaintEventArgs> PaintOver;

        /// <summary>
        /// Repaints the scroll bar.
        /// </summary>
        void Refresh();
    }
}
