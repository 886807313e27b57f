/*
 * Adds a Point position to the bookmark event data, so handlers receive both a bookmark and a
 * location.
 */
using System.Drawing;

namespace Veldevik.Editor.TextSource
{
    public class BookMarkChangedEventArgs : BookMarkEventArgs
    {
        public BookMarkChangedEventArgs(IBookMark bookMark, Point position)
            : base(bookMark)
        {
            Position = position;
        }

        public Point Position { get; set; }
    }
}
