using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Options of the editor's gutter.
    /// </summary>
    [Flags]
    public enum GutterOptions
    {
        /// <summary>
        /// No options.
        /// </summary>
        None = 0,

        /// <summary>
        /// Paint line numbers.
        /// </summary>
        PaintLineNumbers = 1 << 0,
    }
}
