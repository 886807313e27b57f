using System;
using System.Drawing;
using Xunit;

namespace Veldevik.Common.Tests
{
    public class PainterResourcesTests
    {
        public enum Part
        {
            Main,
            Other,
        }

        private class Painter : PainterResources<Part, Part, Part, Part, Part>
        {
            protected override BrushDescription GetBrushDescription(Part type) => MakeSolidBrush(0x102030);

            protected override PenDescription GetPenDescription(Part type) => MakeSolidPen(Color.Red, 2);

            protected override ImageDescription GetImageDescription(Part type) =>
                new ImageDescription(typeof(Painter).Assembly, "Tests.Icon");

            protected override ImageListDescription GetImageListDescription(Part type) =>
                new ImageListDescription(typeof(Painter).Assembly, "Tests.Strip");

            protected override TextStyleDescription GetTextStyleDescription(Part type) =>
                MakeTextStyle(SystemFonts.DefaultFont, type == Part.Main ? 0xFF0000 : 0x0000FF);
        }

        [Fact]
        public void PainterLoadsScaledResourcesAndDisposesThem()
        {
            try
            {
                DisplayScaling.FactorOverride = 2f;
                var painter = new Painter();

                Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30), ((SolidBrush)painter.GetBrush(Part.Main)).Color);
                Assert.Same(painter.GetBrush(Part.Main), painter.GetBrush(Part.Main));
                Assert.Equal(4, painter.GetPen(Part.Main).Width);
                Assert.Equal(4, painter.GetPenWidth(Part.Main));
                var style = painter.GetTextStyle(Part.Main);
                Assert.Equal(Color.Red.ToArgb(), style.ForeColor.ToArgb());
                Assert.Same(style.Font, painter.GetTextStyle(Part.Other).Font);

                // Neither resource has a _HighDpi variant: the normal one is scaled.
                var image = painter.GetImage(Part.Main);
                Assert.Equal(new Size(32, 32), image.Size);
                var strip = painter.GetImageList(Part.Main);
                Assert.Equal(3, strip.Images.Count);
                Assert.Equal(new Size(32, 32), strip.Images[2].Size);
                Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)strip.Images[2]).GetPixel(16, 16).ToArgb());

                painter.Dispose();
                Assert.Empty(strip.Images);
                Assert.Throws<ArgumentException>(() => image.Width);
            }
            finally
            {
                DisplayScaling.FactorOverride = null;
            }
        }
    }
}
