using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Class containing information about event.
    /// </summary>
    public class OutlineEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OutlineEventArgs"/> class.
        /// </summary>
        public OutlineEventArgs(int line)
        {
            Line = line;
            // Both flags start true, so a handler only has to clear the one it wants to block.
            CanCollapse = true;
            CanExpand = true;
        }

        /// <summary>
        /// Gets line.
        /// </summary>
        public int Line { get; set; }

        /// <summary>
        /// Gets a value indicating whether can be expanded.
        /// </summary>
        public bool CanExpand { get; set; }

        /// <summary>
        /// Gets a value indicating whether can be collapsed.
        /// </summary>
        public bool CanCollapse { get; set; }
    }
}
