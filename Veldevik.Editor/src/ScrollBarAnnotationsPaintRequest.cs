using System.Collections.Generic;

namespace Veldevik.Editor
{
    /// <summary>
    /// Holds properties of the scroll bar that are relevant for painting scroll bar annotations.
    /// </summary>
    public class ScrollBarAnnotationsPaintRequest
    {
        /// <summary>
        /// Construct a new instance of ScrollBarAnnotationsPaintRequest.
        /// </summary>
        public ScrollBarAnnotationsPaintRequest(ScrollBarPaintEventArgs paintEventArgs, IEnumerable<ScrollBarAnnotationPaintData> annotations,
            int totalTextLinesCount, int pageSizeInLines, float dpiScale)
        {
            // Arguments are stored as given with no checks, so null references and zero or
            // negative counts are accepted and only surface where the values are used.
            PaintEventArgs = paintEventArgs;
            // The sequence is kept by reference, not copied. A lazy query is evaluated again on
            // each enumeration and sees later changes to its source.
            Annotations = annotations;
            TotalTextLinesCount = totalTextLinesCount;
            PageSizeInLines = pageSizeInLines;
            DpiScale = dpiScale;
        }

        /// <summary>
        /// Scroll bar paint event arguments which contains object to help paint. 
        /// </summary>
        public ScrollBarPaintEventArgs PaintEventArgs
        {
            // Private setters, and the shown code assigns each property only in the constructor.
            get;
            private set;
        }

        /// <summary>
        /// Collection of annotations to paint.
        /// </summary>
        public IEnumerable<ScrollBarAnnotationPaintData> Annotations
        {
            get;
            private set;
        }

        /// <summary>
        /// Total count of lines in the editor.
        /// </summary>
        public int TotalTextLinesCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Page size in lines.
        /// </summary>
        public int PageSizeInLines
        {
            get;
            private set;
        }

        /// <summary>
        /// Scale factor dependent on DPI settings.
        /// </summary>
        public float DpiScale
        {
            get;
            private set;
        }
    }
}
