using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Drawing helpers for images and backgrounds.
    /// </summary>
    public static class DrawingUtilities
    {
        /// <summary>
        /// Renders the image into a new bitmap of the container's size, laid out as a control
        /// background image. The caller owns the result.
        /// </summary>
        public static Image RenderBackgroundImage(Image image, ImageLayout layout, Rectangle container)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            var result = new Bitmap(container.Width, container.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            {
                var bounds = new Rectangle(Point.Empty, container.Size);
                switch (layout)
                {
                    case ImageLayout.Tile:
                        using (var brush = new TextureBrush(image, WrapMode.Tile))
                            g.FillRectangle(brush, bounds);
                        break;
                    case ImageLayout.Center:
                        g.DrawImage(image, new Rectangle(
                            (bounds.Width - image.Width) / 2, (bounds.Height - image.Height) / 2, image.Width, image.Height));
                        break;
                    case ImageLayout.Stretch:
                        g.DrawImage(image, bounds);
                        break;
                    case ImageLayout.Zoom:
                        float scale = Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height);
                        var size = new Size((int)(image.Width * scale), (int)(image.Height * scale));
                        g.DrawImage(image, new Rectangle(
                            (bounds.Width - size.Width) / 2, (bounds.Height - size.Height) / 2, size.Width, size.Height));
                        break;
                    default:
                        g.DrawImage(image, new Rectangle(Point.Empty, image.Size));
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a boolean value that indicates whether the image has an alpha channel; false for null.
        /// </summary>
        public static bool IsImageTransparent(Image image)
        {
            return image != null && Image.IsAlphaPixelFormat(image.PixelFormat);
        }
    }
}
