namespace Veldevik.Editor
{
    /// <summary>
    /// Types of scroll bar annotations.
    /// </summary>
    public enum ScrollBarAnnotationType
    {
        /// <summary>
        /// Changed lines that are not saved.
        /// </summary>
        UnsavedChange,

        /// <summary>
        /// Changed lines that are saved.
        /// </summary>
        SavedChange,

        /// <summary>
        /// A bookmark.
        /// </summary>
        Bookmark,

        /// <summary>
        /// A search result.
        /// </summary>
        SearchResult,

        /// <summary>
        /// A syntax error.
        /// </summary>
        SyntaxError,

        /// <summary>
        /// A warning.
        /// </summary>
        SyntaxWarning,

        /// <summary>
        /// An information message.
        /// </summary>
        SyntaxInfo,

        /// <summary>
        /// The caret line.
        /// </summary>
        CursorPosition,

        /// <summary>
        /// A line highlighted with a line style; see <see cref="LineStyleScrollBarAnnotation"/>.
        /// </summary>
        LineStyle,

        /// <summary>
        /// An annotation given by the <see cref="ScrollBarAnnotations.CustomAnnotationsRequested"/> event.
        /// </summary>
        Custom,
    }
}
