namespace Veldevik.Editor
{
    /// <summary>
    /// Annotation for <see cref="ScrollBarAnnotationType.LineStyle"/> type.
    /// </summary>
    public class LineStyleScrollBarAnnotation : ScrollBarAnnotation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LineStyleScrollBarAnnotation"/> class.
        /// </summary>
        /// <param name="textLineNumber">Number of text line that indicates the line that needs to be annotated.</param>
        /// <param name="lineStyleIndex">Index of line style in the code editor that must highlight this line.</param>
        public LineStyleScrollBarAnnotation(int textLineNumber, int lineStyleIndex)
            : base(ScrollBarAnnotationType.LineStyle, textLineNumber, 1) => LineStyleIndex = lineStyleIndex;

        /// <summary>
        /// Gets the index of line style in the code editor that must highlight this line.
        /// </summary>
        public int LineStyleIndex { get; private set; }
    }
}
