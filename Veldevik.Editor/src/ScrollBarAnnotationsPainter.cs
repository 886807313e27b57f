/*
 * Draws filled rectangles for scroll bar annotations. Paint maps each annotation's first text line
 * to a y position by dividing the track height by the larger of the document's line count and the
 * page size, picks a horizontal band from the track width split into thirds, and sizes the
 * rectangle by the DPI-scaled height and vertical alignment. Annotations are sorted so types with
 * a lower rating are painted last and end up on top. Solid brushes are cached per color and
 * disposed with the painter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common;

#nullable disable
namespace Veldevik.Editor
{
    public class ScrollBarAnnotationsPainter : IScrollBarAnnotationsPainter
    {
        /// <summary>
        /// One brush per distinct color, reused across paints and owned by this painter until
        /// Dispose.
        /// </summary>
        private Dictionary<Color, Brush> brushesCache = new Dictionary<Color, Brush>();

        private bool disposed = false;

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
        }

        /// <inheritdoc />
        public virtual void Paint(ScrollBarAnnotationsPaintRequest request)
        {
            var trackRectangle = request.PaintEventArgs.TrackRect;
            var pixelsPerLine = GetPixelsPerLine(request);
            // The slot for one line is at least 1 pixel tall: at 0.5 pixels per line it is 1 pixel
            // with half 0; at 3.0 pixels per line it is 4 pixels with half 2.
            var totalFullLinePixels = (int)pixelsPerLine + 1;
            var halfTotalFullLinePixels = totalFullLinePixels / 2;
            var graphics = request.PaintEventArgs.Graphics;
            // The track is split into three bands of equal width; for a 17-pixel track the band
            // value is 17 / 3 - 1 = 4 and the full value is 16.
            var partAnnotationWidth = (trackRectangle.Width / 3) - 1;
            var fullAnnotationWidth = trackRectangle.Width - 1;

            var sortedAnnotations = SortAnnotationsByZOrder(request.Annotations);
            foreach (var annotation in sortedAnnotations)
            {
                var annotationY = (int)(annotation.TextLineStartIndex * pixelsPerLine) + trackRectangle.Top;
                var widthAndXOffset = GetAnnotationWidthAndLeftEdge(annotation.HorizontalAlignment, fullAnnotationWidth, partAnnotationWidth);
                var annotationScaledHeight = (int)(annotation.Height * request.DpiScale);
                var singleLineAvailableRectangle = new Rectangle(
                    trackRectangle.Left + widthAndXOffset.Item2,
                    annotationY - halfTotalFullLinePixels,
                    widthAndXOffset.Item1,
                    totalFullLinePixels);

                // Any line count other than 1 takes the multiline path.
                if (annotation.TextLinesCount == 1)
                {
                    DrawAnnotation(graphics, annotation, annotationScaledHeight, singleLineAvailableRectangle);
                }
                else
                {
                    // Covers every line plus two scaled pixels; 4 lines at 3.0 pixels per line
                    // with scale 1.5 give 12 + 3 = 15.
                    var allLinesScaledHeight = (int)((pixelsPerLine * annotation.TextLinesCount) + (request.DpiScale * 2));
                    DrawAnnotationMultiline(graphics, annotation, annotationScaledHeight,
                        singleLineAvailableRectangle,
                        allLinesScaledHeight);
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                foreach (var brush in brushesCache.Values)
                    brush.Dispose();

                brushesCache.Clear();
            }

            disposed = true;
        }

        /// <summary>
        /// Draws an annotation in the vertical scroll bar.
        /// </summary>
        /// <param name="graphics">The graphics surface.</param>
        /// <param name="annotation">The annotation to be drawn.</param>
        /// <param name="annotationScaledHeight">The annotation height scaled for the DPI.</param>
        /// <param name="availableRectangle">The rectangle allocated for the annotation.</param>
        protected virtual void DrawAnnotation(Graphics graphics, ScrollBarAnnotationPaintData annotation,
            int annotationScaledHeight, Rectangle availableRectangle)
        {
            // The brush belongs to the cache and must not be disposed here.
            graphics.FillRectangle(GetBrush(annotation.Color),
                GetAnnotationFillRectangle(availableRectangle, annotationScaledHeight, annotation.VerticalAlignment));
        }

        /// <summary>
        /// Draws an annotation that spans multiple lines in the vertical scroll bar.
        /// </summary>
        /// <param name="graphics">The graphics surface.</param>
        /// <param name="annotation">The annotation to be drawn.</param>
        /// <param name="singleLineScaledHeight">The annotation height scaled for the DPI.</param>
        /// <param name="singleLineAvailableRectangle">The rectangle allocated for the annotation's first line.</param>
        /// <param name="allLinesScaledHeight">
        /// The height of all lines of the annotation, scaled for the DPI.
        /// The height spans all lines of the annotation, not only the first one.
        /// </param>
        protected virtual void DrawAnnotationMultiline(Graphics graphics, ScrollBarAnnotationPaintData annotation,
            int singleLineScaledHeight, Rectangle singleLineAvailableRectangle, int allLinesScaledHeight)
        {
            // The top comes from the single-line alignment of the first line; only the height is
            // then replaced, so the rectangle grows downward over the later lines.
            var allLineAvailableRectangle = GetAnnotationFillRectangle(singleLineAvailableRectangle, singleLineScaledHeight,
                    annotation.VerticalAlignment)
                .WithHeight(allLinesScaledHeight);
            graphics.FillRectangle(GetBrush(annotation.Color), allLineAvailableRectangle);
        }

        private Rectangle GetAnnotationFillRectangle(Rectangle availableRectangle, int annotationScaledHeight,
            ScrollBarAnnotationVerticalAlignment verticalAlignment)
        {
            switch (verticalAlignment)
            {
                case ScrollBarAnnotationVerticalAlignment.Stretch:
                    // Stretch fills the whole slot when the slot is taller, so a marker never
                    // falls below its set height; otherwise it is centered like Center, for
                    // example a 6-pixel marker in a 4-pixel slot moves up by (4 - 6) / 2 = 1
                    // pixel.
                    if (annotationScaledHeight < availableRectangle.Height)
                        return availableRectangle;

                    return availableRectangle.WithHeight(annotationScaledHeight)
                        .WithY(availableRectangle.Y + ((availableRectangle.Height - annotationScaledHeight) / 2));
                case ScrollBarAnnotationVerticalAlignment.Top:
                    return availableRectangle.WithHeight(annotationScaledHeight);
                case ScrollBarAnnotationVerticalAlignment.Center:
                    // When the marker is taller than the slot it overflows equally above and
                    // below.
                    return availableRectangle.WithHeight(annotationScaledHeight).WithY(
                        availableRectangle.Y + ((availableRectangle.Height - annotationScaledHeight) / 2));
                case ScrollBarAnnotationVerticalAlignment.Bottom:
                    return availableRectangle.WithHeight(annotationScaledHeight).WithY(
                        availableRectangle.Bottom - annotationScaledHeight);
                default:
                    throw Check.GetEnumValueNotSupportedException(verticalAlignment);
            }
        }

        /// <summary>
        /// Returns width then left offset within the track. For a 17-pixel track, so a band value
        /// of 4: Stretch gives (17, 0), Left (5, 0), Center (4, 6) and Right (4, 11), leaving a gap
        /// between bands.
        /// </summary>
        private Tuple<int, int> GetAnnotationWidthAndLeftEdge(ScrollBarAnnotationHorizontalAlignment alignment,
            int fullWidth, int partWidth)
        {
            switch (alignment)
            {
                case ScrollBarAnnotationHorizontalAlignment.Stretch:
                    return new Tuple<int, int>(fullWidth + 1, 0);
                case ScrollBarAnnotationHorizontalAlignment.Left:
                    return new Tuple<int, int>(partWidth + 1, 0);
                case ScrollBarAnnotationHorizontalAlignment.Center:
                    return new Tuple<int, int>(partWidth, partWidth + 2);
                case ScrollBarAnnotationHorizontalAlignment.Right:
                    return new Tuple<int, int>(partWidth, ((partWidth + 1) * 2) + 1);
                default:
                    throw Check.GetEnumValueNotSupportedException(alignment);
            }
        }

        private Brush GetBrush(Color color)
        {
            // Color equality also compares named-color state, so a named color and an equal raw
            // ARGB value can get separate cached brushes.
            if (!brushesCache.TryGetValue(color, out var brush))
            {
                brush = new SolidBrush(color);
                brushesCache.Add(color, brush);
            }

            return brush;
        }

        private double GetPixelsPerLine(ScrollBarAnnotationsPaintRequest request)
        {
            // Using the larger count keeps a short document from stretching over the whole track:
            // 10 lines with a 40-line page on a 400-pixel track give 10 pixels per line, so
            // markers stay in the top quarter.
            var linesCount = request.PageSizeInLines > request.TotalTextLinesCount
                ? request.PageSizeInLines
                : request.TotalTextLinesCount;

            return (double)request.PaintEventArgs.TrackRect.Height / linesCount;
        }

        private IEnumerable<ScrollBarAnnotationPaintData> SortAnnotationsByZOrder(
            IEnumerable<ScrollBarAnnotationPaintData> annotations)
        {
            // Descending order draws the highest rating first and the lowest last;
            // OrderByDescending is stable, so equal types keep their incoming order.
            return annotations.OrderByDescending(x => x.Type,
                new ScrollBarAnnotationTypeComparer());
        }

        internal class ScrollBarAnnotationTypeComparer : IComparer<ScrollBarAnnotationType>
        {
            /// <inheritdoc/>
            public int Compare(ScrollBarAnnotationType x, ScrollBarAnnotationType y)
            {
                // Only ratings are compared, so types sharing a rating, such as SyntaxError and
                // Custom at 20, count as equal.
                return this.RateAnnotationTypeForSortingByZOrder(x).CompareTo(RateAnnotationTypeForSortingByZOrder(y));
            }

            /// <summary>
            /// Rates the annotation for sorting the Z-order of painted annotations - to determine which
            /// annotations should be painted atop the other ones.
            /// </summary>
            /// <returns>A smaller value indicates a more important annotation, which is painted later
            /// and possibly overlaps other annotations.</returns>
            protected virtual int RateAnnotationTypeForSortingByZOrder(ScrollBarAnnotationType type)
            {
                // For example, the cursor position, rated 10, is drawn after everything else, and
                // line style markers at 15 cover errors and custom markers at 20.
                switch (type)
                {
                    case ScrollBarAnnotationType.UnsavedChange:
                    case ScrollBarAnnotationType.SavedChange:
                    case ScrollBarAnnotationType.Bookmark:
                        return 50;
                    case ScrollBarAnnotationType.SearchResult:
                        return 40;
                    case ScrollBarAnnotationType.SyntaxWarning:
                    case ScrollBarAnnotationType.SyntaxInfo:
                        return 30;
                    case ScrollBarAnnotationType.SyntaxError:
                        return 20;
                    case ScrollBarAnnotationType.CursorPosition:
                        return 10;
                    case ScrollBarAnnotationType.LineStyle:
                        return 15;
                    case ScrollBarAnnotationType.Custom:
                        return 20;
                    default:
                        throw Check.GetEnumValueNotSupportedException(type);
                }
            }
        }
    }
}
