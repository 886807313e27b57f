using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Kinds of scroll bar annotations that can be enabled.
    /// </summary>
    [Flags]
    public enum ScrollBarAnnotationKinds
    {
        /// <summary>
        /// Syntax errors, warnings and information messages.
        /// </summary>
        Error = 1 << 0,

        /// <summary>
        /// The caret line.
        /// </summary>
        CursorPosition = 1 << 1,

        /// <summary>
        /// Bookmarks.
        /// </summary>
        Bookmark = 1 << 2,

        /// <summary>
        /// Saved and unsaved changes.
        /// </summary>
        Change = 1 << 3,

        /// <summary>
        /// Search results.
        /// </summary>
        SearchResult = 1 << 4,

        /// <summary>
        /// Lines highlighted with line styles.
        /// </summary>
        LineStyle = 1 << 5,

        /// <summary>
        /// Custom annotations.
        /// </summary>
        Custom = 1 << 6,

        /// <summary>
        /// All kinds.
        /// </summary>
        All = Error | CursorPosition | Bookmark | Change | SearchResult | LineStyle | Custom,
    }
}
