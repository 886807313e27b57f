/*
 * Makes resized copies of images and image lists for display scaling. Each public overload asks
 * DisplayScaling.AutoScale for a target size, either from the current display scale or from the
 * given scaleFrom, and passes it to a private helper that builds the copy. AlphaImageList
 * overloads instead build a new AlphaImageList from the source images and the new size. The caller
 * owns and disposes each returned object.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Veldevik.Common
{
    public static class DisplayImageScaling
    {
        public static ImageList CloneAndAutoScaleImageList(ImageList images)
        {
            return CloneAndScaleImageList(images, DisplayScaling.AutoScale(images.ImageSize));
        }

        public static ImageList CloneAndAutoScaleImageList(ImageList images, float scaleFrom)
        {
            return CloneAndScaleImageList(images, DisplayScaling.AutoScale(images.ImageSize, scaleFrom));
        }


        public static AlphaImageList CloneAndAutoScaleImageList(AlphaImageList images)
        {
            return new AlphaImageList(images.Images, DisplayScaling.AutoScale(images.ImageSize));
        }

        public static AlphaImageList CloneAndAutoScaleImageList(AlphaImageList images, float scaleFrom)
        {
            return new AlphaImageList(images.Images, DisplayScaling.AutoScale(images.ImageSize, scaleFrom));
        }

        public static Image CloneAndAutoScaleImage(Image image)
        {
            return CloneAndScaleImage(image, DisplayScaling.AutoScale(image.Size));
        }

        public static Image CloneAndAutoScaleImage(Image image, float scaleFrom)
        {
            return CloneAndScaleImage(image, DisplayScaling.AutoScale(image.Size, scaleFrom));
        }

        private static Image CloneAndScaleImage(Image image, Size newSize)
        {
            // The Bitmap constructor draws the source stretched to newSize into a new bitmap and
            // leaves the source image as it was.
            return new Bitmap(image, newSize);
        }

        /// <summary>
        /// Each entry is first drawn at the source ImageSize into a 32-bit ARGB bitmap through
        /// ImageList.Draw, then stretched to newSize. Every added bitmap therefore already matches
        /// result.ImageSize. An empty source gives an empty list that still has the new size.
        /// </summary>
        private static ImageList CloneAndScaleImageList(ImageList images, Size newSize)
        {
            ImageList result = new ImageList();
            result.ColorDepth = ColorDepth.Depth32Bit;

            // TransparentColor properties default to Color.LightGray for all ImageList controls.
            // To be compatible with .net core always set transparent color to .net core default.
            result.TransparentColor = Color.Transparent;

            result.ImageSize = newSize;
            for (int i = 0; i < images.Images.Count; i++)
            {
                using (Bitmap iconBmp =
                    new Bitmap(images.ImageSize.Width, images.ImageSize.Height, PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(iconBmp))
                    {
                        images.Draw(g, 0, 0, i);
                    }

                    Bitmap scaledIconBmp = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(scaledIconBmp))
                    {
                        // Nearest-neighbour copies whole pixels. At 2x, a 16x16 icon becomes
                        // 32x32, and each source pixel turns into a 2x2 block instead of blurred
                        // edges.
                        g.InterpolationMode = InterpolationMode.NearestNeighbor; // Maintains pixelation
                        g.DrawImage(iconBmp, 0, 0, newSize.Width, newSize.Height);
                    }

                    result.Images.Add(scaledIconBmp);
                }
            }

            return result;
        }
    }
}
