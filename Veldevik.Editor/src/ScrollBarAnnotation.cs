using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Describes scroll bar annotation that is derived from its type.
    /// </summary>
    public class ScrollBarAnnotation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollBarAnnotation"/> class.
        /// </summary>
        /// <param name="type">Annotation type. Use <see cref="LineStyleScrollBarAnnotation"/> if you need <see cref="ScrollBarAnnotationType.LineStyle"/> type.</param>
        /// <param name="textLineStartIndex">Index of text line that indicates text portion that needs to be annotated.</param>
        /// <param name="textLinesCount">Count of text lines that indicates text portion that needs to be annotated.</param>
        /// <exception cref="Exception"><see cref="ScrollBarAnnotationType.LineStyle"/> cannot be the type, create the <see cref="LineStyleScrollBarAnnotation"/> if you need such annotation type.</exception>
        public ScrollBarAnnotation(ScrollBarAnnotationType type, int textLineStartIndex, int textLinesCount = 1)
        {
            // In a base constructor `this` already has the runtime type of the object being built,
            // so this test sees the subclass. LineStyle is therefore accepted only through
            // LineStyleScrollBarAnnotation, which always passes it with a count of 1. Any other
            // caller gets an Exception before a property is set.
            if (type == ScrollBarAnnotationType.LineStyle
                && !(this is LineStyleScrollBarAnnotation)) throw new Exception("Use LineStyleScrollBarAnnotation for LineStyle annotation type.");

            TextLineStartIndex = textLineStartIndex;
            Type = type;
            TextLinesCount = textLinesCount;
        }

        /// <summary>
        /// Gets the index of text line that indicates text portion that needs to be annotated.
        /// </summary>
        public int TextLineStartIndex { get; private set; }

        /// <summary>
        /// Gets the count of text lines that indicates text portion that needs to be annotated.
        /// </summary>
        public int TextLinesCount { get; private set; }

        /// <summary>
        /// Gets the scroll bar annotation type.
        /// </summary>
        public ScrollBarAnnotationType Type { get; private set; }
    }
}
