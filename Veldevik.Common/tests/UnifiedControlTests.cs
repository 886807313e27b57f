using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Xunit;

namespace Veldevik.Common.Tests
{
    /// <summary>
    /// Checks that a transparent control with internal background rendering raises PaintBackground.
    /// It must also let the parent's colour show through a semi-transparent background image and
    /// still draw its own content, both with and without a parent.
    /// </summary>
    public class UnifiedControlTests
    {
        private class TestControl : UnifiedControl
        {
            protected override void OnPaint(Rectangle bounds, Graphics graphics)
            {
                // The 2x2 square covers pixel (1,1), which both renders below expect to be blue.
                graphics.FillRectangle(Brushes.Blue, 0, 0, 2, 2);
            }

            public Bitmap Render()
            {
                var bitmap = new Bitmap(Width, Height);
                using (var g = Graphics.FromImage(bitmap))
                    OnPaint(new PaintEventArgs(g, ClientRectangle));
                return bitmap;
            }
        }

        [Fact]
        public void TransparentControlPaintsParentBackgroundImageAndContent()
        {
            using (var parent = new Panel { BackColor = Color.Lime, Size = new Size(50, 50) })
            using (var image = new Bitmap(4, 4, PixelFormat.Format32bppArgb))
            using (var control = new TestControl { Bounds = new Rectangle(10, 10, 20, 20) })
            {
                using (var g = Graphics.FromImage(image))
                    g.Clear(Color.FromArgb(128, Color.Red));
                control.Parent = parent;
                control.Transparent = true;
                control.BackgroundRendering = UnifiedControl.BackgroundRenderingMode.Internal;
                control.BackgroundImage = image;
                bool raised = false;
                control.PaintBackground += (s, e) => raised = true;

                using (var bitmap = control.Render())
                {
                    Assert.True(raised);
                    Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
                    // Lime from the parent under the half transparent red tile.
                    var pixel = bitmap.GetPixel(10, 10);
                    Assert.True(pixel.R > 100 && pixel.G > 100 && pixel.B < 50, pixel.ToString());
                }

                control.Parent = null;
                using (var bitmap = control.Render())
                    Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
            }
        }
    }
}
