namespace Veldevik.Editor
{
    /// <summary>
    /// Kinds of text selection.
    /// </summary>
    public enum SelectionType
    {
        /// <summary>
        /// A stream of text from one position to another.
        /// </summary>
        Stream,

        /// <summary>
        /// A rectangular block of text.
        /// </summary>
        Block,
    }
}
