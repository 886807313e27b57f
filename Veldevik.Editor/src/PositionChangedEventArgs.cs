using System;
using Veldevik.Editor.TextSource;

namespace Veldevik.Editor
{
    /// <summary>
    /// Provides data for the
    /// <see cref="TextSource.PositionChanged"/> event.
    /// </summary>
    public class PositionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PositionChangedEventArgs"/> class.
        /// </summary>
        public PositionChangedEventArgs(
            UpdateReason reason,
            int deltaX,
            int deltaY)
        {
            // The deltas are stored unchanged, so zero and negative values are kept as passed.
            Reason = reason;
            DeltaX = deltaX;
            DeltaY = deltaY;
        }

        /// <summary>
        /// Gets reason.
        /// </summary>
        public UpdateReason Reason { get; set; }

        /// <summary>
        /// Gets delta X.
        /// </summary>
        public int DeltaX { get; set; }

        /// <summary>
        /// Gets delta Y.
        /// </summary>
        public int DeltaY { get; set; }
    }
}
