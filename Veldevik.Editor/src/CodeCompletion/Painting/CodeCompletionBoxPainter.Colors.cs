namespace Veldevik.Editor.CodeCompletion.Painting
{
    public abstract partial class CodeCompletionBoxPainter
    {
        /// <summary>
        /// Gets color of category filter toolbar background.
        /// </summary>
        protected abstract int CategoryFilterToolbarBackgroundColor { get; }

        /// <summary>
        /// Gets color of border around <see cref="CodeCompletionBox"/>.
        /// </summary>
        protected abstract int BorderColor { get; }

        /// <summary>
        /// Gets color of focus rectangle highlighting currently selected item
        /// in <see cref="CodeCompletionBox"/>.
        /// </summary>
        protected abstract int ItemFocusRectangleColor { get; }

        /// <summary>
        /// Gets color of category filter button background
        /// when button is hovered.
        /// </summary>
        protected abstract int CategoryFilterButtonHoveredColor { get; }

        /// <summary>
        /// Gets color of category filter button background
        /// when button is pressed.
        /// </summary>
        protected abstract int CategoryFilterButtonPressedColor { get; }

        /// <summary>
        /// Gets color of <see cref="CodeCompletionBox"/>
        /// background.
        /// </summary>
        protected abstract int BackgroundColor { get; }

        /// <summary>
        /// Gets color of
        /// <see cref="CodeCompletionBox.NoSuggestionsText"/>.
        /// </summary>
        protected abstract int NoSuggestionsTextColor { get; }
    }
}
