namespace Veldevik.Editor
{
    /// <summary>
    /// Vertical alignment of a scroll bar annotation on its line; values match
    /// <see cref="ScrollBarAnnotationAlignment"/>.
    /// </summary>
    public enum ScrollBarAnnotationVerticalAlignment
    {
        /// <summary>
        /// The full height of the line, or the annotation's height centred on it if that is greater.
        /// </summary>
        Stretch = 0,

        /// <summary>
        /// At the top of the line.
        /// </summary>
        Top = 1,

        /// <summary>
        /// Centred on the line.
        /// </summary>
        Center = 2,

        /// <summary>
        /// At the bottom of the line.
        /// </summary>
        Bottom = 3,
    }
}
