using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Options of the editor's scroll bars.
    /// </summary>
    [Flags]
    public enum ScrollingOptions
    {
        /// <summary>
        /// Use the system scroll bars.
        /// </summary>
        SystemScrollbars = 1 << 0,

        /// <summary>
        /// Paint annotations over the vertical scroll bar.
        /// </summary>
        VerticalScrollBarAnnotations = 1 << 1,
    }
}
