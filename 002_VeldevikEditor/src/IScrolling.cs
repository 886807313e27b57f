namespace Veldevik.Editor
{
    /// <summary>
    /// Represents the scrolling settings and scroll bars of the editor.
    /// </summary>
    public interface IScrolling
    {
        /// <summary>
        /// Gets the scrolling options.
        /// </summary>
        ScrollingOptions Options { get; }

        /// <summary>
        /// Gets the vertical scroll bar.
        /// </summary>
        IScrollBar VScrollBar { get; }
    }
}
