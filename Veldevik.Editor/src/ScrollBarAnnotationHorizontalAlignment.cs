namespace Veldevik.Editor
{
    /// <summary>
    /// Horizontal alignment of a scroll bar annotation in the track; values match
    /// <see cref="ScrollBarAnnotationAlignment"/>.
    /// </summary>
    public enum ScrollBarAnnotationHorizontalAlignment
    {
        /// <summary>
        /// The full width of the track.
        /// </summary>
        Stretch = 0,

        /// <summary>
        /// The left third of the track.
        /// </summary>
        Left = 1,

        /// <summary>
        /// The middle third of the track.
        /// </summary>
        Center = 2,

        /// <summary>
        /// The right third of the track.
        /// </summary>
        Right = 3,
    }
}
