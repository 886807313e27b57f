namespace Veldevik.Editor
{
    /// <summary>
    /// Alignment of a scroll bar annotation in both directions; each value is cast to
    /// <see cref="ScrollBarAnnotationHorizontalAlignment"/> and <see cref="ScrollBarAnnotationVerticalAlignment"/>.
    /// </summary>
    public enum ScrollBarAnnotationAlignment
    {
        /// <summary>
        /// Stretched in both directions.
        /// </summary>
        Stretch = 0,

        /// <summary>
        /// Centred in both directions.
        /// </summary>
        Center = 2,
    }
}
