using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Veldevik.Common.Tests
{
    public class DisplayScalingTests
    {
        private static Image[] MakeImages(int size) =>
            new Image[] { new Bitmap(size, size), new Bitmap(size, size) };

        private static ImageList MakeList(int size)
        {
            var list = new ImageList { ImageSize = new Size(size, size) };
            list.Images.AddRange(MakeImages(size));
            return list;
        }

        [Fact]
        public void ImagesAreOriginalsWithoutScalingAndSizedCopiesWithIt()
        {
            using (var normal = MakeList(16))
            using (var high = MakeList(32))
            using (var alphaNormal = new AlphaImageList(MakeImages(16), new Size(16, 16)))
            using (var alphaHigh = new AlphaImageList(MakeImages(32), new Size(32, 32)))
            using (var image = new Bitmap(16, 16))
            using (var imageHigh = new Bitmap(32, 32))
            using (var images = new DisplayScaledImages(() => normal, () => high))
            using (var alphaImages = new DisplayScaledAlphaImages(() => alphaNormal, () => alphaHigh))
            using (var single = new DisplayScaledImage(() => image, () => imageHigh))
            using (var singleNoHigh = new DisplayScaledImage(() => image, () => null))
            using (var byKey = new DisplayScaledImagesByKey<int>(k => image, k => imageHigh))
            {
                try
                {
                    DisplayScaling.FactorOverride = 1f;
                    Assert.Same(normal, images.Images);
                    Assert.Same(alphaNormal, alphaImages.Images);
                    Assert.Same(image, single.Image);
                    Assert.Same(image, byKey.GetImage(7));

                    // 1.5: the 2x inputs are scaled down to 24, the normal ones up to 24.
                    DisplayScaling.FactorOverride = 1.5f;
                    var size = new Size(24, 24);
                    Assert.Equal(size, images.Images.ImageSize);
                    Assert.Equal(2, images.Images.Images.Count);
                    Assert.Same(high, images.ImagesNotScaled);
                    Assert.Equal(size, alphaImages.Images.ImageSize);
                    Assert.Equal(size, alphaImages.Images.Images[1].Size);
                    Assert.Same(alphaHigh, alphaImages.ImagesNotScaled);
                    Assert.Equal(size, single.Image.Size);
                    Assert.Same(imageHigh, single.ImageNotScaled);
                    Assert.Equal(size, singleNoHigh.Image.Size);
                    Assert.Equal(size, byKey.GetImage(7).Size);
                    using (var list = DisplayImageScaling.CloneAndAutoScaleImageList(normal))
                        Assert.Equal(new[] { size, size }, list.Images.Cast<Image>().Select(i => i.Size));
                    using (var list = DisplayImageScaling.CloneAndAutoScaleImageList(alphaHigh, 2f))
                        Assert.Equal(size, list.Images[0].Size);
                    using (var copy = DisplayImageScaling.CloneAndAutoScaleImage(image))
                        Assert.Equal(size, copy.Size);
                }
                finally
                {
                    DisplayScaling.FactorOverride = null;
                }
            }
        }
    }
}
