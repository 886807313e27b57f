/*
 * Exposes a fixed set of editor cursors, each loaded from an embedded .cur resource the first time
 * its property is read and reused after that. Each property reads a Lazy<Cursor> whose factory
 * calls Load with the resource file name.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Veldevik.Editor
{
    internal static class CustomCursors
    {
        public static Cursor VSplit
        {
            // The first read runs the resource load; later reads return the same Cursor object.
            get => vsplit.Value;
        }

        public static Cursor HSplit
        {
            get => hsplit.Value;
        }

        public static Cursor LeftArrow
        {
            get => leftArrow.Value;
        }

        public static Cursor ShowWhiteSpace
        {
            get => showWhiteSpace.Value;
        }

        public static Cursor HideWhiteSpace
        {
            get => hideWhiteSpace.Value;
        }

        public static Cursor IncrementalSearch
        {
            get => incrementalSearch.Value;
        }

        public static Cursor ReverseIncrementalSearch
        {
            get => reverseIncrementalSearch.Value;
        }

        /// <summary>
        /// Passes typeof(SyntaxEdit) so the helper locates the named resource relative to that
        /// type.
        /// </summary>
        private static Cursor Load(string name) =>
                Common.ColorCursorHelper.LoadFromResource(typeof(SyntaxEdit), name);

        /// <summary>
        /// Default Lazy mode lets only one thread run the factory; if Load throws, the exception is
        /// cached and rethrown on later reads.
        /// </summary>
        private static Lazy<Cursor> vsplit = new Lazy<Cursor>(() => Load("VSplit.cur"));
        private static Lazy<Cursor> hsplit = new Lazy<Cursor>(() => Load("HSplit.cur"));
        private static Lazy<Cursor> leftArrow = new Lazy<Cursor>(
            () => Load("LeftArrow.cur"));
        private static Lazy<Cursor> showWhiteSpace = new Lazy<Cursor>(
            () => Load("ShowWhiteSpace.cur"));
        private static Lazy<Cursor> hideWhiteSpace = new Lazy<Cursor>(
            () => Load("HideWhiteSpace.cur"));
        private static Lazy<Cursor> incrementalSearch = new Lazy<Cursor>(
           () => Load("IncrementalSearch.cur"));
        private static Lazy<Cursor> reverseIncrementalSearch = new Lazy<Cursor>(
            () => Load("ReverseIncrementalSearch.cur"));
    }
}
