using System;
using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// Describes scroll bar annotation that is received in <see cref="CodeEditor.ScrollBarCustomAnnotations"/> event to paint custom annotations.
    /// </summary>
    public class ScrollBarAnnotationPaintData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollBarAnnotationPaintData"/> class.
        /// </summary>
        /// <param name="type">Scroll bar annotation type.</param>
        /// <param name="textLineStartIndex">Text line index that is the start of the line for annotation.</param>
        /// <param name="horizontalAlignment">The scroll bar horizontal alignment.</param>
        /// <param name="verticalAlignment">Describes a vertical alignment.</param>
        /// <param name="color">The scroll bar annotation color.</param>
        /// <param name="height">The scroll bar annotation height (for vertical scroll bar, this is the height of annotation, for horizontal scroll bar, this is width of the annotation).</param>
        /// <param name="textLinesCount">Count of lines that must be annotated.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="textLinesCount"/> must be greater than 0.</exception>
        public ScrollBarAnnotationPaintData(ScrollBarAnnotationType type, int textLineStartIndex, ScrollBarAnnotationHorizontalAlignment horizontalAlignment, ScrollBarAnnotationVerticalAlignment verticalAlignment, Color color, int height, int textLinesCount = 1)
        {
            // A count of zero or less throws before any property is assigned. The
            // combined-alignment constructor chains here and gets the same check. The default of 1
            // annotates the start line alone.
            if (textLinesCount <= 0) throw new ArgumentOutOfRangeException(nameof(textLinesCount));

            // The combined-alignment overload reaches here by casting one enum value to both
            // alignment types. An enum cast keeps the numeric value, so the members of the three
            // alignment enums must line up by value. A number with no matching member is stored as
            // is, with no error.
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;

            Color = color;
            // Height is measured along the scroll bar: it is the height on a vertical bar and the
            // width on a horizontal one. Unlike the line count, it gets no range check.
            Height = height;
            TextLineStartIndex = textLineStartIndex;
            TextLinesCount = textLinesCount;
            Type = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollBarAnnotationPaintData"/> class.
        /// </summary>
        /// <param name="type">Scroll bar annotation type.</param>
        /// <param name="textLineStartIndex">Text line index that is the start of the line for annotation.</param>
        /// <param name="alignment">The scroll bar horizontal and vertical alignment.</param>
        /// <param name="color">The scroll bar annotation color.</param>
        /// <param name="height">The scroll bar annotation height (for vertical scroll bar, this is the height of annotation, for horizontal scroll bar, this is width of the annotation).</param>
        /// <param name="textLinesCount">Count of lines that must be annotated.</param>
        public ScrollBarAnnotationPaintData(ScrollBarAnnotationType type, int textLineStartIndex, ScrollBarAnnotationAlignment alignment, Color color, int height, int textLinesCount = 1)
            : this(type, textLineStartIndex, (ScrollBarAnnotationHorizontalAlignment)alignment, (ScrollBarAnnotationVerticalAlignment)alignment, color, height, textLinesCount)
        {
        }

        /// <summary>
        /// Gets a horizontal alignment.
        /// </summary>
        public ScrollBarAnnotationHorizontalAlignment HorizontalAlignment { get; private set; }

        /// <summary>
        /// Gets a vertical alignment.
        /// </summary>
        public ScrollBarAnnotationVerticalAlignment VerticalAlignment { get; private set; }

        /// <summary>
        /// Gets the scroll bar annotation color.
        /// </summary>
        public Color Color { get; private set; }

        /// <summary>
        /// Gets the scroll bar annotation height.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Gets the text line index that is the start of the line for annotation.
        /// </summary>
        public int TextLineStartIndex { get; private set; }

        /// <summary>
        /// Gets the count of lines that must be annotated.
        /// </summary>
        public int TextLinesCount { get; private set; }

        /// <summary>
        /// Gets the scroll bar annotation type.
        /// </summary>
        public ScrollBarAnnotationType Type { get; private set; }
    }
}
