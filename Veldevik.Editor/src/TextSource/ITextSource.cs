using System.Collections.Generic;
using Veldevik.Common;
using Veldevik.Syntax;

namespace Veldevik.Editor.TextSource
{
    /// <summary>
    /// Represents the text an editor shows, with its marks and state.
    /// </summary>
    public interface ITextSource
    {
        /// <summary>
        /// Gets the changes of the last notification.
        /// </summary>
        NotifyState State { get; }

        /// <summary>
        /// Gets the bookmarks.
        /// </summary>
        IEnumerable<IBookMark> BookMarks { get; }

        /// <summary>
        /// Gets the regions of changed lines.
        /// </summary>
        IEnumerable<ModifiedLineRegion> ModifiedLineRegions { get; }

        /// <summary>
        /// Gets the syntax errors found by the parser.
        /// </summary>
        IEnumerable<ISyntaxError> SyntaxErrors { get; }

        /// <summary>
        /// Gets the ranges found by the last search.
        /// </summary>
        IEnumerable<IRange> SearchResults { get; }

        /// <summary>
        /// Gets the lines highlighted with line styles: <see cref="IBookMark.Position"/> is the
        /// position, <see cref="IBookMark.Index"/> the index of the style.
        /// </summary>
        IEnumerable<IBookMark> LineStyles { get; }

        /// <summary>
        /// Adds a notifier that is called with this source as sender after each change.
        /// </summary>
        void AddNotifier(INotifier notifier);

        /// <summary>
        /// Removes a notifier added with <see cref="AddNotifier"/>.
        /// </summary>
        void RemoveNotifier(INotifier notifier);
    }
}
