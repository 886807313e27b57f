/*
 * Extension methods on System.Drawing's Graphics: one draws a pen outline that stays within the
 * given rectangle, the other draws an image centred in bounds.
 */
using System;
using System.Drawing;

namespace Veldevik.Common
{
    public static class GraphicsExtensions
    {
        public static void DrawRectangleAlignedInside(this Graphics graphics, Pen pen, Rectangle rect)
        {
            var r = rect;
            // Width 3 gives an adjustment of 1, because 1.5 is truncated, and a size adjustment of
            // 3, so (0,0,10,10) becomes (1,1,7,7).
            var adjustment = (int)(pen.Width / 2.0f);
            var sizeAdjustment = (int)pen.Width;
            r.X += adjustment;
            r.Y += adjustment;
            r.Width -= sizeAdjustment;
            r.Height -= sizeAdjustment;
            graphics.DrawRectangle(pen, r);
        }

        public static void DrawAlignedImage(this Graphics graphics, Image image, Rectangle bounds, ContentAlignment alignment = ContentAlignment.MiddleCenter)
        {
            if (alignment != ContentAlignment.MiddleCenter)
                throw new NotImplementedException();

            // Integer division centres the image; an image larger than bounds gets a negative
            // offset and overflows both sides equally.
            graphics.DrawImage(image, new Point(bounds.Left + (bounds.Width - image.Width) / 2, bounds.Top + (bounds.Height - image.Height) / 2));
        }
    }
}
