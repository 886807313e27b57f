using System;

namespace Veldevik.Editor.TextSource
{
    /// <summary>
    /// Provides the bookmark of a bookmark event.
    /// </summary>
    public class BookMarkEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BookMarkEventArgs"/> class.
        /// </summary>
        public BookMarkEventArgs(IBookMark bookMark)
        {
            BookMark = bookMark;
        }

        /// <summary>
        /// Gets the bookmark.
        /// </summary>
        public IBookMark BookMark { get; }
    }
}
