using System.Drawing;
using Xunit;

namespace Veldevik.Common.Tests
{
    public class GraphicsExtensionsTests
    {
        [Fact]
        public void RectangleStaysInsideAndImageIsCentred()
        {
            using (var bitmap = new Bitmap(20, 20))
            using (var g = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.Black, 3))
            using (var image = new Bitmap(4, 4))
            {
                g.Clear(Color.White);
                g.DrawRectangleAlignedInside(pen, new Rectangle(5, 5, 10, 10));
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(14, 14).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(4, 4).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(15, 15).ToArgb());

                using (var ig = Graphics.FromImage(image))
                    ig.Clear(Color.Red);
                g.Clear(Color.White);
                g.DrawAlignedImage(image, new Rectangle(0, 0, 10, 10));
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(3, 3).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(6, 6).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(2, 2).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(7, 7).ToArgb());
            }
        }
    }
}
