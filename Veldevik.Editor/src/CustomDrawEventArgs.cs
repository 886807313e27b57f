using System;
using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// Class containing information about event.
    /// </summary>
    public class CustomDrawEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets painter.
        /// </summary>
        public Common.IPainter? Painter { get; set; }

        /// <summary>
        /// Gets draw stage.
        /// </summary>
        public DrawStage DrawStage { get; set; }

        /// <summary>
        /// Gets draw state.
        /// </summary>
        public DrawState DrawState { get; set; }

        /// <summary>
        /// Gets rect.
        /// </summary>
        public Rectangle Rect { get; set; }

        /// <summary>
        /// Gets draw info.
        /// </summary>
        public IDrawInfo? DrawInfo { get; set; }

        /// <summary>
        /// Gets or set a value indicating whether event was handled.
        /// </summary>
        public bool Handled { get; set; }
    }
}
