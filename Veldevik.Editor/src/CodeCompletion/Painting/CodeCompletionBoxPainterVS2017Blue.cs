using System;

namespace Veldevik.Editor.CodeCompletion.Painting
{
    /// <summary>
    /// Defines painter for <see cref="CodeCompletionBox"/>
    /// that is similar to VS 2017 Blue theme.
    /// </summary>
    public class CodeCompletionBoxPainterVS2017Blue : CodeCompletionBoxPainter
    {
        /// <inheritdoc/>
        protected override int CategoryFilterToolbarBackgroundColor =>
            Convert.ToInt32("FFFFFF", 16);

        /// <inheritdoc/>
        protected override int BorderColor =>
            Convert.ToInt32("E5C365", 16);

        /// <inheritdoc/>
        protected override int ItemFocusRectangleColor =>
            Convert.ToInt32("007ACC", 16);

        /// <inheritdoc/>
        protected override int CategoryFilterButtonHoveredColor =>
            Convert.ToInt32("C4D5FF", 16);

        /// <inheritdoc/>
        protected override int CategoryFilterButtonPressedColor =>
            Convert.ToInt32("C4D5FF", 16);

        /// <inheritdoc/>
        protected override int BackgroundColor =>
            Convert.ToInt32("FFFFFF", 16);

        /// <inheritdoc/>
        protected override int NoSuggestionsTextColor =>
            Convert.ToInt32("000000", 16);
    }
}
