using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// Describes scroll bar annotation appearance that is returned by <see cref="CodeEditor.ScrollBarAnnotationsAppearance"/> event handler.
    /// </summary>
    public class ScrollBarAnnotationTypeAppearance
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollBarAnnotationTypeAppearance"/> class.
        /// </summary>
        /// <param name="horizontalAlignment">Horizontal alignment. <see cref="ScrollBarAnnotationHorizontalAlignment"/>.</param>
        /// <param name="verticalAlignment">Vertical alignment. <see cref="ScrollBarAnnotationVerticalAlignment"/>.</param>
        /// <param name="color">The scroll bar annotation color.</param>
        /// <param name="height">The scroll bar annotation height (for vertical scroll bar, this is the height of annotation, for horizontal scroll bar, this is width of the annotation).</param>
        public ScrollBarAnnotationTypeAppearance(ScrollBarAnnotationHorizontalAlignment horizontalAlignment, ScrollBarAnnotationVerticalAlignment verticalAlignment, Color color, int height)
        {
            // Unlike ScrollBarAnnotationPaintData, this type holds no line range or annotation
            // type, only how annotations are drawn, so nothing is validated. The
            // combined-alignment constructor casts one value to both alignment enums. The cast
            // keeps the number, so members must match by value across the enums.
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;

            Color = color;
            // Height is measured along the scroll bar: it is the height on a vertical bar and the
            // width on a horizontal one. No range check is applied.
            Height = height;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollBarAnnotationTypeAppearance"/> class.
        /// </summary>
        /// <param name="alignment">The scroll bar horizontal and vertical alignment. <see cref="ScrollBarAnnotationAlignment"/>.</param>
        /// <param name="color">The scroll bar annotation color.</param>
        /// <param name="height">The scroll bar annotation height (for vertical scroll bar, this is the height of annotation, for horizontal scroll bar, this is width of the annotation).</param>
        public ScrollBarAnnotationTypeAppearance(ScrollBarAnnotationAlignment alignment, Color color, int height)
            : this((ScrollBarAnnotationHorizontalAlignment)alignment, (ScrollBarAnnotationVerticalAlignment)alignment, color, height)
        {
        }

        /// <summary>
        /// Gets a horizontal alignment. <see cref="ScrollBarAnnotationHorizontalAlignment"/>.
        /// </summary>
        public ScrollBarAnnotationHorizontalAlignment HorizontalAlignment { get; private set; }

        /// <summary>
        /// Gets a vertical alignment. <see cref="ScrollBarAnnotationVerticalAlignment"/>.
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
    }
}
