/*
 * Runs ScrollBarAnnotationsPainter on a white 18 by 100 bitmap and reads rows and columns back as
 * strings of colour letters, so one assert states a whole line of pixels. Paint builds a single
 * request around a 100 px track for the given annotations and DPI scale; Row and Column turn the
 * result into text. The first case checks placement by line, by horizontal and vertical alignment
 * and stacking order; the second checks that a DPI scale of 2 doubles the mark.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace Veldevik.Editor.Tests
{
    public class ScrollBarAnnotationsPainterTests
    {
        /// <summary>
        /// Returns a bitmap the caller must dispose; the Graphics and the painter are disposed
        /// before returning, so the picture is complete.
        /// </summary>
        private static Bitmap Paint(float dpiScale, params ScrollBarAnnotationPaintData[] annotations)
        {
            var bmp = new Bitmap(18, 100);
            using (var g = Graphics.FromImage(bmp))
            using (var painter = new ScrollBarAnnotationsPainter())
            {
                g.Clear(Color.White);
                var track = new Rectangle(0, 0, 18, 100);
                painter.Paint(new ScrollBarAnnotationsPaintRequest(
                    new ScrollBarPaintEventArgs(g, track, track), annotations, 10, 5, dpiScale));
            }

            return bmp;
        }

        /// <summary>
        /// Only exact pure red, green, blue or magenta map to a letter; any blended or white pixel
        /// becomes '.', so antialiased edges count as empty.
        /// </summary>
        private static string Row(Bitmap bmp, int y) =>
            new string(Enumerable.Range(0, bmp.Width).Select(x =>
                bmp.GetPixel(x, y).ToArgb() == Color.Red.ToArgb() ? 'R' :
                bmp.GetPixel(x, y).ToArgb() == Color.Green.ToArgb() ? 'G' :
                bmp.GetPixel(x, y).ToArgb() == Color.Blue.ToArgb() ? 'B' :
                bmp.GetPixel(x, y).ToArgb() == Color.Magenta.ToArgb() ? 'M' : '.').ToArray());

        /// <summary>
        /// Column x is character x of each row string, from top to bottom.
        /// </summary>
        private static string Column(Bitmap bmp, int x) =>
            new string(Enumerable.Range(0, bmp.Height).Select(y => Row(bmp, y)[x]).ToArray());

        [Fact]
        public void PaintsAnnotationsAtTheirLinesAndThirds()
        {
            const ScrollBarAnnotationVerticalAlignment center = ScrollBarAnnotationVerticalAlignment.Center;
            using (var bmp = Paint(1,
                new ScrollBarAnnotationPaintData(ScrollBarAnnotationType.UnsavedChange, 0,
                    ScrollBarAnnotationHorizontalAlignment.Left, ScrollBarAnnotationVerticalAlignment.Stretch, Color.Red, 6, 3),
                new ScrollBarAnnotationPaintData(ScrollBarAnnotationType.CursorPosition, 5,
                    ScrollBarAnnotationHorizontalAlignment.Stretch, center, Color.Blue, 2),
                new ScrollBarAnnotationPaintData(ScrollBarAnnotationType.Bookmark, 5,
                    ScrollBarAnnotationHorizontalAlignment.Center, center, Color.Green, 6),
                new ScrollBarAnnotationPaintData(ScrollBarAnnotationType.SyntaxError, 8, ScrollBarAnnotationAlignment.Center, Color.Magenta, 4)))
            {
                // 10 lines on a 100 px track: 10 px a line, a line's slot is 11 px centred on it.
                Assert.Equal("RRRRRR............", Row(bmp, 10));
                // The green bookmark is 5 px wide starting at column 7 and drawn one row above the
                // blue cursor line, which spans the whole width.
                Assert.Equal(".......GGGGG......", Row(bmp, 48));
                // Blue is listed before green yet covers it in rows 49 and 50, so paint order is
                // not the array order.
                Assert.Equal("BBBBBBBBBBBBBBBBBB", Row(bmp, 49));
                Assert.Equal(new string('R', 27) + new string('.', 73), Column(bmp, 0).Replace('B', '.'));
                Assert.Equal(new string('.', 47) + "GGBBGG" + new string('.', 25) + "MMMM" + new string('.', 18), Column(bmp, 9));
            }

            using (var bmp = Paint(2, new ScrollBarAnnotationPaintData(ScrollBarAnnotationType.SearchResult, 2,
                ScrollBarAnnotationHorizontalAlignment.Right, ScrollBarAnnotationVerticalAlignment.Top, Color.Green, 4)))
            {
                Assert.Equal(new string('.', 15) + new string('G', 8) + new string('.', 77), Column(bmp, 15));
                Assert.Equal(".............GGGGG", Row(bmp, 15));
            }
        }
    }
}
