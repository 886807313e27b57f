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

        /// <summary>
        /// Fills a border of the given width along the inner edges of the rectangle.
        /// </summary>
        public static void DrawBorderWithBrush(Graphics g, Brush brush, Rectangle rect, int width)
        {
            g.FillRectangle(brush, rect.Left, rect.Top, rect.Width, width);
            g.FillRectangle(brush, rect.Left, rect.Bottom - width, rect.Width, width);
            g.FillRectangle(brush, rect.Left, rect.Top + width, width, rect.Height - (2 * width));
            g.FillRectangle(brush, rect.Right - width, rect.Top + width, width, rect.Height - (2 * width));
        }

        /// <summary>
        /// Fills a triangle pointing down in the middle of the rectangle: size + 1 rows, the first
        /// 2 * size + 1 pixels wide, each next one 2 pixels narrower.
        /// </summary>
        public static void DrawTriangleDown(Graphics g, Brush brush, Rectangle rect, int size)
        {
            int centerX = rect.Left + (rect.Width / 2);
            int top = rect.Top + ((rect.Height - (size + 1)) / 2);
            for (int i = 0; i <= size; i++)
                g.FillRectangle(brush, centerX - (size - i), top + i, (2 * (size - i)) + 1, 1);
        }
    }
}
