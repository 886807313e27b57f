namespace Veldevik.Editor.CodeCompletion.Painting
{
    /// <summary>
    /// Brushes of <see cref="CodeCompletionBoxPainter"/>.
    /// </summary>
    public enum CodeCompletionBoxPainterBrush
    {
        /// <summary>
        /// Background of the completion box.
        /// </summary>
        Background,

        /// <summary>
        /// Background of the category filter toolbar.
        /// </summary>
        CategoryFilterToolbarBackground,

        /// <summary>
        /// Background of a hovered category filter button.
        /// </summary>
        CategoryFilterButtonHovered,

        /// <summary>
        /// Background of a pressed category filter button.
        /// </summary>
        CategoryFilterButtonPressed,
    }

    /// <summary>
    /// Pens of <see cref="CodeCompletionBoxPainter"/>.
    /// </summary>
    public enum CodeCompletionBoxPainterPen
    {
        /// <summary>
        /// Border of the completion box.
        /// </summary>
        Border,

        /// <summary>
        /// Focus rectangle of the selected item.
        /// </summary>
        ItemFocusRectangle,
    }

    /// <summary>
    /// Text styles of <see cref="CodeCompletionBoxPainter"/>.
    /// </summary>
    public enum CodeCompletionBoxPainterTextStyle
    {
        /// <summary>
        /// Text shown when there are no suggestions.
        /// </summary>
        NoSuggestionsText,
    }

    /// <summary>
    /// Images of <see cref="CodeCompletionBoxPainter"/>.
    /// </summary>
    public enum CodeCompletionBoxPainterImage
    {
    }

    /// <summary>
    /// Image lists of <see cref="CodeCompletionBoxPainter"/>.
    /// </summary>
    public enum CodeCompletionBoxPainterImageList
    {
    }
}
