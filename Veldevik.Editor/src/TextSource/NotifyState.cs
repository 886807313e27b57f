using System;

namespace Veldevik.Editor.TextSource
{
    /// <summary>
    /// Changes a text source reports to its notifiers.
    /// </summary>
    [Flags]
    public enum NotifyState
    {
        /// <summary>
        /// The caret has moved.
        /// </summary>
        PositionChanged = 1 << 0,

        /// <summary>
        /// The count of lines has changed.
        /// </summary>
        CountChanged = 1 << 1,

        /// <summary>
        /// The selection has changed.
        /// </summary>
        BlockChanged = 1 << 2,

        /// <summary>
        /// A bookmark has changed.
        /// </summary>
        BookMarkChanged = 1 << 3,

        /// <summary>
        /// A change has been undone.
        /// </summary>
        Undo = 1 << 4,

        /// <summary>
        /// The text has been edited.
        /// </summary>
        Edit = 1 << 5,

        /// <summary>
        /// The text is modified.
        /// </summary>
        Modified = 1 << 6,

        /// <summary>
        /// The modified state has changed.
        /// </summary>
        ModifiedChanged = 1 << 7,

        /// <summary>
        /// The first search result has changed.
        /// </summary>
        FirstSearchChanged = 1 << 8,

        /// <summary>
        /// The text has been parsed.
        /// </summary>
        TextParsed = 1 << 9,

        /// <summary>
        /// The lines have been replaced.
        /// </summary>
        StringsChanged = 1 << 10,

        /// <summary>
        /// The scrolling options have changed.
        /// </summary>
        ScrollingOptionsChanged = 1 << 11,

        /// <summary>
        /// The scroll position has changed.
        /// </summary>
        ScrollingOriginChanged = 1 << 12,

        /// <summary>
        /// A line has changed.
        /// </summary>
        TextLineChanged = 1 << 13,
    }
}
